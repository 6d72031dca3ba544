/*
 * Streams Secure Drawer files up (Export) and down (Import) in 256 KB chunks. Progress and errors
 * are published in static per-file tables, keyed by a unique id the caller chooses. Export streams
 * through SecureDrawerApi for legacy two-part tokens and hands other tokens to UtopiaToSDObject;
 * it checks for a cancel request before each chunk. Import opens a download token and copies the
 * body into a temp file, decrypting it with AES when the file has a password, then returns a
 * stream over that file. Reading an error, or a stored 100%, removes that entry, so pollers see
 * each one once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using efcCore.Data;
using efcCore.Ext;
using efcCore.Util;
using jalriZa.API.Utopia.UtopiaSDInterface;

namespace jalriZa.API.SecureDrawer
{
    /// <summary>
    /// Error, cancel and progress tables for exports, shared across threads, with a separate lock
    /// for each table.
    /// </summary>
    public static class SecureDrawerFileExportStatus
    {
        private static Hashtable errors = new Hashtable();
        private static readonly object _errorLock = new object();
        private static HashSet<string> cancelFile = new HashSet<string>();
        private static readonly object _cancelLock = new object();
        private static Hashtable fileStatus = new Hashtable();
        private static readonly object _statusLock = new object();

        public static void AddError(string fileId, String error)
        {
            lock (_errorLock)
            {
                errors[fileId] = error;
            }
        }

        /// <summary>
        /// Read-once: returns the stored error and removes it, or returns null when there is none.
        /// </summary>
        public static String Error(string fileId)
        {
            lock (_errorLock)
            {
                String error = null;
                if (errors.Contains(fileId))
                {
                    error = errors[fileId].ToString();
                    errors.Remove(fileId);
                }
                return error;
            }
        }

        public static void CancelFile(string fileId)
        {
            lock (_cancelLock)
            {
                if (!cancelFile.Contains(fileId))
                {
                    cancelFile.Add(fileId);
                }
            }
        }

        /// <summary>
        /// Consumes the flag: the first call after CancelFile returns true and clears it, so each
        /// cancel is acted on once.
        /// </summary>
        public static bool FileCancelled(string fileId)
        {
            lock (_cancelLock)
            {
                if (cancelFile.Contains(fileId))
                {
                    cancelFile.Remove(fileId);
                    return true;
                }
                return false;
            }
        }

        public static void CancelStatus(string fileId)
        {
            lock (_statusLock)
            {
                if (fileStatus.ContainsKey(fileId))
                {
                    fileStatus.Remove(fileId);
                }
            }
        }

        public static void UpdatePercentage(String fileId, String percentage)
        {
            lock (_statusLock)
            {
                fileStatus[fileId] = percentage;
            }
        }

        /// <summary>
        /// An id with no entry reads as 100, so an id that has finished, never started, or was
        /// cleared by CancelStatus after an error all look complete; pollers need Error to tell
        /// them apart. A stored "100" is returned once and then removed, and text that does not
        /// parse reads as 0.
        /// </summary>
        public static int Percentage(String fileId)
        {
            lock (_statusLock)
            {
                if (fileStatus.ContainsKey(fileId))
                {
                    int percentage = 0;
                    Int32.TryParse(fileStatus[fileId].ToString(), out percentage);
                    if (percentage == 100)
                    {
                        fileStatus.Remove(fileId);
                    }
                    return percentage;
                }
                return 100;
            }

        }
    }

    /// <summary>
    /// The same read-once error table and progress table for imports, with no cancel support.
    /// </summary>
    public static class SecureDrawerFileImportStatus
    {
        private static Hashtable errors = new Hashtable();
        private static readonly object _errorLock = new object();
        private static Hashtable fileStatus = new Hashtable();
        private static readonly object _statusLock = new object();

        public static void AddError(string fileId, String error)
        {
            lock (_errorLock)
            {
                errors[fileId] = error;
            }
        }

        public static String Error(string fileId)
        {
            lock (_errorLock)
            {
                String error = null;
                if (errors.Contains(fileId))
                {
                    error = errors[fileId].ToString();
                    errors.Remove(fileId);
                }
                return error;
            }
        }

        public static void UpdateStatus(string fileId, string percentage)
        {
            lock (_statusLock)
            {
                fileStatus[fileId] = percentage;
            }
        }

        public static void CancelStatus(string fileId)
        {
            lock (_statusLock)
            {
                if (fileStatus.ContainsKey(fileId))
                {
                    fileStatus.Remove(fileId);
                }
            }
        }

        /// <summary>
        /// Behaves like the export Percentage. Import stores at most 99, so this method never
        /// removes an import entry; an absent id reads as 100.
        /// </summary>
        public static int GetPercentage(string fileId)
        {
            lock (_statusLock)
            {
                if (fileStatus.ContainsKey(fileId))
                {
                    int percentage = 0;
                    Int32.TryParse(fileStatus[fileId].ToString(), out percentage);
                    if (percentage == 100)
                    {
                        fileStatus.Remove(fileId);
                    }
                    return percentage;
                }
                return 100;
            }
        }
    }

    public static class SecureDrawerFileUtility
    {
        // 256KB at a time
        const int BufferSize = 0x40000;

        /// <summary>
        /// Returns true only when the server answers 200 OK after the body is written; a cancel, an
        /// exception or any other status gives false.
        /// </summary>
        public static bool Export(string authToken, Stream fileStream, AldenoFile file, int sdFileId, string password, string fileUniqueId)
        {
            var success = false;

            // Legacy two-part tokens stream straight to SecureDrawerApi; other tokens go through
            // the Utopia path.
            if (APIUtils.AuthTokenUtils.IsLegacyAuthToken(authToken))
            {
                int bytesRead = 0;
                long bytesReadTotal = 0;
                int percentage = 0;

                byte[] buffer = new byte[BufferSize];
                String tempPath = null;
                HttpWebRequest request = null;
                Stream webStream = null;

                try
                {
                    request = SecureDrawerApi.StartUploadSDFileStream(authToken, sdFileId, file.SizeInBytes, password);
                    webStream = request.GetRequestStream();
                    do
                    {
                        // Checked before every read, so a cancel takes effect within one chunk;
                        // the server is told through UploadFileCancel and the method returns
                        // false.
                        if (SecureDrawerFileExportStatus.FileCancelled(fileUniqueId))
                        {
                            try
                            {
                                webStream.Close();
                            }
                            catch
                            {
                            }
                            SecureDrawerApi.UploadFileCancel(authToken, sdFileId);
                            return false;
                        }
                        bytesRead = fileStream.Read(buffer, 0, BufferSize);
                        bytesReadTotal = bytesReadTotal + bytesRead;
                        // Example: 524288 of 1048576 bytes gives 50. The final pass reads 0 bytes
                        // and writes nothing, which ends the loop; a stream of the full stated
                        // size ends at 100.
                        percentage = (int)(((double)bytesReadTotal / file.SizeInBytes) * 100);
                        SecureDrawerFileExportStatus.UpdatePercentage(fileUniqueId, percentage.ToString());
                        webStream.Write(buffer, 0, bytesRead);
                    } while (bytesRead > 0);
                }
                catch (Exception ex)
                {
                    DebugLogger.WriteLine("SecureDrawerFileUtility", "Export()");
                    // Records the inner exception's message when there is one, then removes
                    // progress, so a poller reads 100 and must check Error.
                    SecureDrawerFileExportStatus.AddError(fileUniqueId, ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                    SecureDrawerFileExportStatus.CancelStatus(fileUniqueId);
                    return false;
                }
                finally
                {
                    try
                    {
                        if (webStream != null)
                        {
                            webStream.Close();
                        }
                        if (!String.IsNullOrEmpty(tempPath))
                        {
                            File.Delete(tempPath);
                        }
                        // The response is read only after the body stream is closed. This also
                        // runs after the cancel and catch returns, but those have already fixed
                        // the result at false.
                        if (request != null)
                        {
                            var response = (HttpWebResponse)request.GetResponse();
                            success = response.StatusCode == HttpStatusCode.OK;
                            response.Close();
                        }
                    }
                    catch (WebException)
                    {
                        success = false;
                    }
                    catch { }
                }
            }
            else
            {
                success = UtopiaToSDObject.UploadFileStream(authToken, fileStream, sdFileId, file.SizeInBytes, password, fileUniqueId);
            }

            return success;
        }


        /// <summary>
        /// Returns an open FileStream at position 0 over a temp file, or null after recording the
        /// error. The caller owns the stream, and nothing here deletes the temp file on success.
        /// </summary>
        public static FileStream Import(string fileUniqueId, string authToken, AldenoSecureDrawerFile file)
        {
            int bytesRead = 0;
            long bytesReadTotal = 0;
            int percentage = 0;
            byte[] buffer = new byte[BufferSize];
            AesManaged aesManaged = null;
            FileStream resultFileStream = null;
            HttpWebResponse response = null;
            Stream stream = null;
            String tempPath = null;
            string fileToken = null;

            try
            {
                // The download token is opened first and is closed in the finally block whenever
                // one was obtained, including after a failure.
                fileToken = SecureDrawerApi.DownloadFileOpen(authToken, file.SecureDrawerID);
                response = SecureDrawerApi.StartDownloadSDFileStream(authToken, fileToken);
                stream = response.GetResponseStream();
                // The temp name is a new GUID in hex digits with a ".tmp" extension, placed in the
                // working temp location.
                tempPath = Path.Combine(DirectoryExt.GetWorkingTempLocation(), System.Guid.NewGuid().ToString("N") + ".tmp");
                resultFileStream = new FileStream(tempPath, FileMode.OpenOrCreate);

                if (!PasswordProtected(file))
                {
                    do
                    {
                        bytesRead = stream.Read(buffer, 0, BufferSize);
                        bytesReadTotal = bytesReadTotal + bytesRead;
                        percentage = (int)(((double)bytesReadTotal / file.SizeInBytes) * 100);
                        // cap at 99 to avoid a jump to 100%.
                        SecureDrawerFileImportStatus.UpdateStatus(fileUniqueId, (percentage == 100) ? "99" : percentage.ToString());

                        resultFileStream.Write(buffer, 0, bytesRead);
                    } while (bytesRead > 0);
                    // Rewinds so the caller reads from the start of the copied data.
                    resultFileStream.Position = 0;
                }
                else
                {
                    // PBKDF2 over the file password with a fixed salt and the default iteration
                    // count gives a 16-byte AES key, and the same bytes are used as the IV.
                    // Decryption only works if the file was encrypted with the same derivation.
                    byte[] salt = Encoding.UTF8.GetBytes("secure-drawer-salt");
                    var rfc2898DeriveBytes = new Rfc2898DeriveBytes(file.Password, salt);
                    byte[] key = rfc2898DeriveBytes.GetBytes(16);
                    aesManaged = new AesManaged { Key = key, IV = key };
                    // Decrypted bytes go into the temp file. Disposing the CryptoStream also
                    // closes resultFileStream, which is why the file is reopened below.
                    using (var cryptoStream = new CryptoStream(resultFileStream, aesManaged.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        do
                        {
                            bytesRead = stream.Read(buffer, 0, BufferSize);
                            bytesReadTotal = bytesReadTotal + bytesRead;
                            percentage = (int)(((double)bytesReadTotal / file.SizeInBytes) * 100);
                            // cap at 99 to avoid a jump to 100%.
                             SecureDrawerFileImportStatus.UpdateStatus(fileUniqueId, AdjustPercentage(percentage).ToString());

                            cryptoStream.Write(buffer, 0, bytesRead);
                        } while (bytesRead != 0);
                        // Processes the final padded block; a padding error, such as from a wrong
                        // password, throws and lands in the catch.
                        cryptoStream.FlushFinalBlock();
                    }
                    SecureDrawerFileImportStatus.UpdateStatus(fileUniqueId, AdjustPercentage(percentage).ToString());
                    // A fresh stream over the finished file starts at position 0.
                    resultFileStream = new FileStream(tempPath, FileMode.OpenOrCreate);
                }

                return resultFileStream;
            }
            catch (Exception ex)
            {
                // The stream may already be closed by the CryptoStream; disposing it again is
                // harmless. The partial temp file is then deleted.
                if (resultFileStream != null)
                {
                    resultFileStream.Dispose();
                }
                if (!String.IsNullOrEmpty(tempPath))
                {
                    File.Delete(tempPath);
                }

                DebugLogger.WriteLine("SecureDrawerFileUtility", "Import()");
                SecureDrawerFileImportStatus.AddError(fileUniqueId, ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                SecureDrawerFileImportStatus.CancelStatus(fileUniqueId);

                return null;
            }
            finally
            {
                if (aesManaged != null)
                {
                    aesManaged.Dispose();
                }

                try
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
                catch { }

                if (response != null)
                {
                    response.Close();
                }

                if (!String.IsNullOrEmpty(fileToken))
                {
                    SecureDrawerApi.DownloadFileClose(authToken, fileToken);
                }
            }
        }

        /// <summary>
        /// Clamps to 99, e.g. 100 becomes 99, so a finished import is never reported as 100 here.
        /// </summary>
        static int AdjustPercentage(int percentage)
        {
            return (percentage <= 99) ? percentage : 99;
        }

        /// <summary>
        /// Both the hash and the plain password must be present; a file with only a hash is
        /// downloaded without decryption.
        /// </summary>
        private static bool PasswordProtected(AldenoSecureDrawerFile file)
        {
            return !String.IsNullOrEmpty(file.PasswordHash) && !String.IsNullOrEmpty(file.Password);
        }
    }
}
