using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using efcCore.Classes.Util.SecureDrawer;
using efcCore.Commands;
using efcCore.Util;
using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.Controllers;
using jalriZa.API.Utopia.DataClasses;
using jalriZa.API.Utopia.Logic;
using jalriZa.API.Utopia.UtopiaSDInterface;

namespace jalriZa.API.SecureDrawer
{
    /// <summary>
    /// API Methods for communication with Secure Drawer API
    /// </summary>
    public static class SecureDrawerApi
    {
        public static string SDBaseUrl = "https://api.docstore.example/";
        private static string ApiKey = "YOUR_API_KEY";

        #region Helpers

        private static string GetExceptionDescription(WebException wexc)
        {
            // The result joins the status and message as "status: message". When the status is
            // empty the leading ':' is trimmed, though the space after it remains. For example,
            // "Not Found" with "bad id" gives "Not Found: bad id".
            var statusDescription = GetStatusDescription(wexc);
            var exceptionMessage = GetExceptionMessage(wexc);
            return string.Format("{0}: {1}", statusDescription, exceptionMessage).TrimStart(':');
        }

        private static string GetExceptionMessage(WebException wexc)
        {
            // With no response, as on a timeout or DNS failure, there is no body to read, so the
            // exception's own message is used.
            if (wexc.Response == null) return wexc.Message;

            using (var wstream = wexc.Response.GetResponseStream())
            {
                var exMsg = UtopiaExceptionHelper.GetExceptionFromResponse(wstream);
                wstream.Close();
                return exMsg;
            }
        }

        private static string GetStatusDescription(WebException wexc)
        {
            try
            {
                // The cast throws when Response is null or is not HTTP, and that case reports an
                // empty status.
                return ((HttpWebResponse) wexc.Response).StatusDescription;
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion

        #region API Calls

        /// <summary>
        /// Get the list of Secure Drawer Accounts for this user.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static List<SdAccountLogin> GetLegacySDAccounts(string username, string password)
        {
            try
            {
                var url = SDBaseUrl + "SDPartner/GetLogins";
                List<SdAccountLogin> logins = null;

                var request = WebRequest.Create(url) as HttpWebRequest;

                request.Accept = "application/json";
                request.ContentType = "application/json";
                request.Method = "POST";
                // This is set again by SetPostData(ref request); the zero length lets the POST go
                // out without a body.
                request.ContentLength = 0;
                // The timeout is 3600000 ms, which is one hour. The same value is used for every
                // call in this class.
                request.Timeout = 3600000;
                request.Headers.Add("ApiKey", ApiKey);
                request.Headers.Add("SDUserName", username);
                request.Headers.Add("SDUserPassword", password);

                SetPostData(ref request);

                var response = (HttpWebResponse)request.GetResponse();

                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    var result = sr.ReadToEnd();
                    // The body is round-tripped through UTF-8 bytes before it is parsed, so
                    // non-ASCII names in logins survive.
                    logins = Serializer.Deserialize<List<SdAccountLogin>>(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(result))).ReadToEnd(), "none");
                }

                response.Close();
                
                return logins;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetAccounts()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                // Callers see any transport failure as an InternalServerError fault, with the
                // status and server message as the reason.
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// Authenticates the user agains the Secure Drawer API and returns the authentication token.
        /// </summary>
        /// <param name="login"></param>
        /// <returns></returns>
        public static string GetAuthToken(SdAccountLogin login)
        {
            try
            {
                //Authenticate against utopia and securedrawer

                if (login.accountID != 0)
                {
                    // When accountID is non-zero the newer platform is tried first. Any exception
                    // from it, not only a WebException, is swallowed, and the legacy token
                    // endpoint is called with the whole login object serialized as JSON.
                    try
                    {

                        return AuthenticationLogic.Authenticate(TokenManager.ObtainCredentials(login), login.accountID);
                    }
                    catch
                    {
                        var url = SDBaseUrl + "SDPartner/GenerateSDAuthToken";
                        var request = WebRequest.Create(url) as HttpWebRequest;

                        request.Method = "POST";
                        request.Accept = "application/json";
                        request.ContentType = "application/json";
                        request.Timeout = 3600000;
                        request.Headers.Add("ApiKey", ApiKey);

                        SetPostData(ref request, Serializer.Serialize(login));

                        // The token comes back as a JSON string with its quotes removed.
                        return GetResponseString(request);

                    }
                }
                else
                {
                    // When accountID is zero the token is built locally from the stored
                    // credentials, with no call to the legacy endpoint.
                    return AuthTokenUtils.CreateFromUtopiaCredentials(TokenManager.ObtainCredentials(login));
                }
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetAuthToken()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// Return permissions for this account.
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <returns>See SdFolderPermission Class Reference</returns>
        public static SdFolderPermission GetAccountPermissions(string authToken)
        {
            try
            {
                SdFolderPermission sdFolderPermission;

                // Legacy sessions get full write, delete and notify permission without asking the
                // server. Only sessions on the newer platform have their permissions looked up.
                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    sdFolderPermission = new SdFolderPermission
                    {
                        write = true,
                        delete = true,
                        notify = true
                    };
                }
                else
                {
                    sdFolderPermission = UtopiaToSDObject.GetAccountPermission(authToken);
                }

                return sdFolderPermission;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetFolder()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        public static List<SdAccountLogin> GetAccounts(string username, string password, string mfa)
        {
            var sdList = new List<SdAccountLogin>();
            var succeeded = false;

            try
            {
                //Get a token from UO Passport
                var token = OAuthController.GetTokenCredentials(username, password, mfa);

                if (token != null && token.AccessToken != null)
                {
                    var utoAccts = AuthenticationController.Get(token.AccessToken);

                    //If the current user has authorized accounts
                    if(utoAccts.AuthAccounts != null)
                    {
                        //Update the UO Passport token within the server memory
                        foreach(var authAccount in utoAccts.AuthAccounts)
                        {
                            // The same token is stored under the same UserId once per authorized
                            // account. Repeating it is harmless because each call adds or updates
                            // a single entry.
                            TokenManager.AddOrUpdateInMemoryCredentials(token.UserId, token);
                        
                            sdList.Add(new SdAccountLogin
                            {
                                accountID = authAccount.RoleID,
                                login = username,
                                password = password,
                                loginID = authAccount.UserID,
                                utopiaMfaToken = token.MfaToken,
                                isAdmin = authAccount.SystemPermissions.NodeManagement.Enabled,
                                mappingIdentifier = authAccount.Identifier.ToString(),
                                organization = authAccount.AccountName
                            });

                        }
                        // succeeded is set even when AuthAccounts is an empty list. In that case
                        // no account is added and the legacy fallback is still skipped.
                        succeeded = true;
                    }
                    else
                    {
                        //Update the UO Passport token within the server memory
                        TokenManager.AddOrUpdateInMemoryCredentials(token.UserId, token);

                        sdList.Add(new SdAccountLogin
                        {
                            accountID = utoAccts.AuthAccount.RoleID,
                            login = username,
                            password = password,
                            loginID = (int)token.UserId,
                            utopiaMfaToken = token.MfaToken,
                            isAdmin = utoAccts.AuthAccount.SystemPermissions.NodeManagement.Enabled,
                            mappingIdentifier = utoAccts.AuthAccount.Identifier.ToString(),
                            organization = utoAccts.AuthAccount.AccountName
                        });
                        succeeded = true;
                    }
                }
            }
            catch (Exception e)
            {
             throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), 
                    new FaultReason(UtopiaExceptionHelper.GetExceptionFromResponse(e.Message)), new FaultCode("Server"));
            }

            // Only reached when no account from the newer platform was added and no MFA code was
            // supplied. A caller that passes an MFA code never falls back to the legacy service,
            // even when the newer platform returned nothing.
            if (!succeeded && string.IsNullOrEmpty(mfa))
            {
                //If we failed to authenticate with the UO Passport API, fall back to the legacy API and check the credentials there
                var legAcctList = GetLegacySDAccounts(username, password);

                //If the user had any UO accounts, we need to remove them from the legacy account list to prevent duplicates
                if (sdList.Count > 0)
                {
                    // Duplicates are matched by organization name alone. Any legacy account whose
                    // organization equals one already added from the newer platform is dropped, so
                    // the newer platform's entry wins.
                    var acctsToRemove = legAcctList.Where(legAcct => sdList.Select(newAccts => newAccts.organization).Contains(legAcct.organization)).ToList();

                    foreach (var acct in acctsToRemove)
                        legAcctList.Remove(acct);
                }

                //Add the remaining SD accounts to the account list to return
                sdList.AddRange(legAcctList);

            }
            return sdList;
        }

        /// <summary>
        /// Returns a folder for the given folder ID. This call will return a permission object just like the
        /// GetFolderPermission method.
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="SdFolderId">Numeric Folder ID taken from a SdFolder Class Reference container folder</param>
        /// <returns>See SdFolder Class Reference</returns>
        public static SdFolder GetFolder(string authToken, int SdFolderId)
        {
            try
            {
                SdFolder sdfolder;

                // The token's format decides which backend serves the call. A legacy token goes to
                // the REST endpoint with the id in a header, any other token goes to
                // UtopiaToSDObject.
                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    sdfolder = null;

                    var url = SDBaseUrl + "SDObject/GetFolder";
                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.ContentLength = 0;
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);
                    request.Headers.Add("SdFolderId", SdFolderId.ToString());

                    SetPostData(ref request);

                    var response = (HttpWebResponse)request.GetResponse();

                    // Get the stream containing content returned by the server.
                    // The using block ensures the stream is automatically closed.
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        sdfolder = Serializer.Deserialize<SdFolder>(sr.ReadToEnd(), "/json");
                    }

                    response.Close();
                }
                else
                {
                    sdfolder = UtopiaToSDObject.GetFolder(authToken, SdFolderId);
                }

                return sdfolder;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetFolder()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments );
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// Returns a folder for the given folder ID. This call will return a permission object just like the
        /// GetFolderPermission method.
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="id">string mappingIdentifier taken from a SdFolder Class Reference container folder</param>
        /// <returns>See SdFolder Class Reference</returns>
        public static SdFolder GetFolderByMappingIdentifier(string authToken, string id)
        {
            try
            {
                SdFolder sdfolder;
                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                { 

                    sdfolder = null;

                    var url = SDBaseUrl + "SDObject/GetFolderByMappingIdentifier";
                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.ContentLength = 0;
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);
                    request.Headers.Add("MappingIdentifier", id);

                    SetPostData(ref request);

                    var response = (HttpWebResponse)request.GetResponse();

                    // Get the stream containing content returned by the server.
                    // The using block ensures the stream is automatically closed.
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        sdfolder = Serializer.Deserialize<SdFolder>(sr.ReadToEnd(), "/json");
                    }

                    response.Close();
                }
                else
                {
                    sdfolder = UtopiaToSDObject.GetFolderByMappingIdentifier(authToken, id);
                }
                return sdfolder;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetFolderByMappingIdentifier()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// Returns an array containing the account's root drawers.
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <returns>See SdFolder Class Reference</returns>
        public static List<SdFolder> GetDrawers(string authToken)
        {
            try
            {
                List<SdFolder> sdfolders;

                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    sdfolders = null;

                    var url = SDBaseUrl + "SDObject/GetDrawers";
                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.ContentLength = 0;
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);

                    SetPostData(ref request);

                    var response = (HttpWebResponse)request.GetResponse();

                    // Get the stream containing content returned by the server.
                    // The using block ensures the stream is automatically closed.
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        sdfolders = Serializer.Deserialize<List<SdFolder>>(sr.ReadToEnd(), "/json");
                    }

                    response.Close();
                }
                else
                {
                    sdfolders = UtopiaToSDObject.GetDrawers(authToken);
                }

                return sdfolders;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetDrawers()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// Returns an array of child folders based on the Folder ID passed. The top level drawers can be obtained by passing a 1 to the method.
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="parentID">Numeric Folder ID taken from a SdFolder Class Reference container folder</param>
        /// <returns>See SdFolder Class Reference</returns>
        public static List<SdFolder> GetFolders(string authToken, int parentID)
        {
            try
            {
                List<SdFolder> sdfolders;
                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    sdfolders = null;

                    var url = SDBaseUrl + "SDObject/GetFolders";
                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.ContentLength = 0;
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);
                    request.Headers.Add("SdFolderId", parentID.ToString());

                    SetPostData(ref request);

                    var response = (HttpWebResponse)request.GetResponse();

                    // Get the stream containing content returned by the server.
                    // The using block ensures the stream is automatically closed.
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        sdfolders = Serializer.Deserialize<List<SdFolder>>(sr.ReadToEnd(), "/json");
                    }

                    response.Close();
                }
                else
                {
                    sdfolders = UtopiaToSDObject.GetFolders(authToken, parentID);
                }

                return sdfolders;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetFolders()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// This call will create a new file for uploading. The response object will contain the information for uploading the file.
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="fileUploadObject">New file object created from the SdFileUpload Class Reference</param>
        /// <returns>See SdFile Class Reference</returns>
        public static SdFile CreateFile(string authToken, SdFileUpload fileUploadObject)
        {
            try
            {
                SdFile fileObj;

                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    var url = SDBaseUrl + "SDObject/CreateFile";
                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);

                    SetPostData(ref request, Serializer.Serialize(fileUploadObject));

                    var response = (HttpWebResponse)request.GetResponse();

                    // Get the stream containing content returned by the server.
                    // The using block ensures the stream is automatically closed.
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        fileObj = Serializer.Deserialize<SdFile>(sr.ReadToEnd(), "/json");
                    }

                    response.Close();
                }
                else
                {
                    fileObj = UtopiaToSDObject.CreateFile(authToken, fileUploadObject);
                }

                return fileObj;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "CreateFile()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// Returns a mapping identifier for any given internal SD object identifier (file or folder)
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="SdFolderId">Numeric SD object ID taken from an SdFolder Class Reference or an SdFile Class Reference container folder</param>
        /// <returns>The mapping identifier</returns>
        public static string GetFolderMappingIdentifier(string authToken, int SdFolderId)
        {
            try
            {
                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {

                    var url = SDBaseUrl + "SDObject/GetFolderMappingIdentifier";
                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.ContentLength = 0;
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);
                    request.Headers.Add("SdFolderId", SdFolderId.ToString());

                    SetPostData(ref request);

                    // The mapping identifier comes back as a JSON string, and GetResponseString
                    // strips its quotes.
                    return GetResponseString(request);
                }


                return UtopiaToSDObject.GetFolderMappingIdentifier(authToken, SdFolderId);

            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetFolderMappingIdentifier()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// Cancel the file upload
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="SdFileID">Numeric SD object file ID taken from an SdFile Class Reference container folder</param>
        /// <returns>true on success otherwise returns false</returns>
        public static bool UploadFileCancel(string authToken, int SdFileID)
        {
            if (!AuthTokenUtils.IsLegacyAuthToken(authToken)) return UtopiaToSDObject.UploadFileCancel(authToken, SdFileID);

            try
            {
                var url = SDBaseUrl + "SDObject/UploadFileCancel";
                var request = WebRequest.Create(url) as HttpWebRequest;

                request.Method = "POST";
                request.Accept = "application/json";
                request.ContentType = "application/json";
                request.Timeout = 3600000;
                request.Headers.Add("ApiKey", ApiKey);
                request.Headers.Add("SDAuthToken", authToken);
                request.Headers.Add("SdFileId", SdFileID.ToString());

                SetPostData(ref request);

                var response = (HttpWebResponse)request.GetResponse();
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    var result = false;
                    // A body that is not a literal true or false leaves result false, so an
                    // unexpected reply reads as a failed cancel.
                    bool.TryParse(sr.ReadToEnd(), out result);
                    return result;
                }
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "UploadFileCancel()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                // A network or HTTP failure is logged and reported as false rather than thrown,
                // unlike most calls in this class.
                return false;
            }
        }

        /// <summary>
        /// Begin a download of a file
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="SdFileID">Numeric SD object file ID taken from an SdFile Class Reference container folder</param>
        /// <returns></returns>
        public static string DownloadFileOpen(string authToken, int SdFileID)
        {
            try
            {
                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    var url = SDBaseUrl + "SDObject/DownloadFileOpen";
                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);
                    request.Headers.Add("SdFileId", SdFileID.ToString());

                    SetPostData(ref request);

                    return GetResponseString(request);
                }
                    
                return UtopiaToSDObject.DownloadFileOpen(authToken, SdFileID);
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "DownloadFileOpen()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                // Unlike the lookups, download failures are rethrown as a plain Exception carrying
                // the status and server message, not as a FaultException.
                throw new Exception(comments);
            }
        }

        /// <summary>
        /// Start the upload of a file to Secure Drawer
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="SdFileID">Numeric SD object file ID taken from an SdFile Class Reference container folder</param>
        /// <param name="fileLength">File length in bytes.</param>
        /// <param name="password">Password to be used in AES encryption or empty string</param>
        /// <returns>An HttpWebRequest object for writing the file bytes to the server</returns>
        public static HttpWebRequest StartUploadSDFileStream(string authToken, int SdFileID, long fileLength, string password)
        {
            // This only builds the request; nothing is sent yet. The caller must write exactly
            // fileLength bytes to GetRequestStream and then call GetResponse. Because write
            // buffering is off, the declared ContentLength must match the bytes written or the
            // send fails.
            try
            {
                var url = SDBaseUrl + "SDObject/UploadFileStream";
                var request = WebRequest.Create(url) as HttpWebRequest;

                request.Method = "POST";
                request.Accept = "application/json";
                request.ContentType = "application/json";
                request.ContentLength = fileLength;
                request.Timeout = 3600000;
                // With buffering off, the file is streamed straight to the socket instead of being
                // held in memory first. This needs the ContentLength set just above.
                request.AllowWriteStreamBuffering = false;
                request.Headers.Add("ApiKey", ApiKey);
                request.Headers.Add("SDAuthToken", authToken);
                request.Headers.Add("SdFileId", SdFileID.ToString());
                // The header is added even when password is empty; the docs describe an empty
                // string as no encryption.
                request.Headers.Add("Password", password);

                return request;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "StartUploadSDFileStream()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new Exception(comments);
            }
        }

        /// <summary>
        /// Start the download of a file from Secure Drawer
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="downloadUid">The download token</param>
        /// <returns>An HttpWebResponse object for reading the bytes of the file from the server</returns>
        public static HttpWebResponse StartDownloadSDFileStream(string authToken, string downloadUid)
        {
            try
            {
                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    var url = SDBaseUrl + "SDObject/DownloadFileStream";
                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.ContentLength = 0;
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);
                    request.Headers.Add("DownloadIdentifier", downloadUid);

                    // The response is handed to the caller still open, and the caller must close
                    // it once the file bytes have been read.
                    return (HttpWebResponse)request.GetResponse();
                }
                    
                return UtopiaToSDObject.DownloadFileStream(authToken, downloadUid);
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "StartDownloadSDFileStream()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new Exception(comments);
            }
        }

        /// <summary>
        /// Returns the file size in bytes for a file being downloaded.
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="downloadUid">The download token</param>
        /// <returns>The number of bytes to be downloaded</returns>
        public static long GetDownloadFileSize(string authToken, string downloadUid)
        {
            try
            {
                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    var url = SDBaseUrl + "SDObject/DownloadFileSize";
                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);
                    request.Headers.Add("DownloadIdentifier", downloadUid);

                    SetPostData(ref request);

                    var response = (HttpWebResponse)request.GetResponse();
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        long result = 0;
                        // A body that does not parse as a number yields 0, which is also what a
                        // WebException returns. Callers cannot tell an empty file from a failure.
                        long.TryParse(sr.ReadToEnd(), out result);
                        return result;
                    }
                }
                
                return UtopiaToSDObject.GetDownloadFileSize(authToken, downloadUid);
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetDownloadFileSize()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                return 0;
            }
        }

        /// <summary>
        /// Close the download operation.
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="downloadUid">The download identifier</param>
        /// <returns>true on success otherwise returns false</returns>
        public static bool DownloadFileClose(string authToken, string downloadUid)
        {
            try
            {
                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    var url = SDBaseUrl + "SDObject/DownloadFileClose";
                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);
                    request.Headers.Add("DownloadIdentifier", downloadUid);

                    SetPostData(ref request);

                    var response = (HttpWebResponse)request.GetResponse();
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        var result = false;
                        // As with cancel, any body other than a literal true or false reads as
                        // false.
                        bool.TryParse(sr.ReadToEnd(), out result);
                        return result;
                    }
                }
                
                return UtopiaToSDObject.DownloadFileClose(authToken, downloadUid);
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "DownloadFileClose()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                return false;
            }
        }

        #endregion


        #region Users

        /// <summary>
        /// Get admin user values
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="LoginID">SD login ID for user retrieved with SdAccountLogin.GetAccounts</param>
        /// <returns>an SdAdminUser object containing the user's information.</returns>
        public static SdAdminUser GetAdmin(string authToken, int LoginID)
        {
            try
            {
                SdAdminUser adUser;

                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                { 
                    var url = SDBaseUrl + "SDUser/GetAdminUser";

                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);
                    request.Headers.Add("LoginID", LoginID.ToString());

                    SetPostData(ref request);

                    var response = (HttpWebResponse)request.GetResponse();

                    // Get the stream containing content returned by the server.
                    // The using block ensures the stream is automatically closed.
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        adUser = Serializer.Deserialize<SdAdminUser>(sr.ReadToEnd(), "/json");
                    }

                    response.Close();
                }
                else
                {
                    adUser = UtopiaToSDUser.GetAdmin(authToken, LoginID);
                }
                return adUser;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetAdmin()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// Get guest user values
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="LoginID">SD login ID for user retrieved with SdAccountLogin.GetGuestUsers or SdAccountLogin.CreateGuestUser</param>
        /// <returns>an SdGuestUser object containing the user's information.</returns>
        public static SdGuestUser GetGuestUser(string authToken, int LoginID)
        {
            try
            {
                SdGuestUser guestUser;
                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                { 
                    var url = SDBaseUrl + "SDUser/GetGuestUser";

                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);
                    request.Headers.Add("LoginID", LoginID.ToString());

                    SetPostData(ref request);

                    var response = (HttpWebResponse)request.GetResponse();

                    // Get the stream containing content returned by the server.
                    // The using block ensures the stream is automatically closed.
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        guestUser = Serializer.Deserialize<SdGuestUser>(sr.ReadToEnd(), "/json");
                    }

                    response.Close();
                }
                else
                {
                    guestUser = UtopiaToSDUser.GetGuestUser(authToken, LoginID);
                }
                return guestUser;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetGuestUser()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// Get list of guest user values
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <returns>List of guest users</returns>
        public static List<SdGuestUser> GetGuestUsers(string authToken)
        {
            try
            {
                List<SdGuestUser> guestUsers;

                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    var url = SDBaseUrl + "SDUser/GetGuestUsers";

                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);

                    SetPostData(ref request);

                    var response = (HttpWebResponse)request.GetResponse();

                    //Get the stream containing content returned by the server.
                    // The using block ensures the stream is automatically closed.
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        guestUsers = Serializer.Deserialize<List<SdGuestUser>>(sr.ReadToEnd(), "/json");
                    }

                    response.Close();
                }
                else
                {
                    guestUsers = UtopiaToSDUser.GetGuestUsers(authToken);
                }

                return guestUsers;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetGuestUsers()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// Get the admin user groups
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <returns>An array of group objects</returns>
        public static List<SdUserGroupInfo> GetAdminGroups(string authToken)
        {
            try
            {
                List<SdUserGroupInfo> adminGroups;

                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    var url = SDBaseUrl + "SDUser/GetAdminUserGroups";

                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);

                    SetPostData(ref request);

                    var response = (HttpWebResponse)request.GetResponse();

                    // Get the stream containing content returned by the server.
                    // The using block ensures the stream is automatically closed.
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        adminGroups = Serializer.Deserialize<List<SdUserGroupInfo>>(sr.ReadToEnd(), "/json");
                    }

                    response.Close();
                }
                else
                {
                    adminGroups = UtopiaToSDUser.GetAdminGroups(authToken);
                }
                return adminGroups;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "GetAdminGroups()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        /// <summary>
        /// Creates a Secure Drawer Guest user.
        /// </summary>
        /// <param name="authToken">Authentication token for this session.</param>
        /// <param name="GuestToCreate">New guest user object created from the SdGuestUser Class Reference</param>
        /// <returns>an SdGuestUser object containing the user's information.</returns>
        public static SdGuestUser CreateGuestUser(string authToken, SdNewGuestUser GuestToCreate)
        {
            try
            {
                SdGuestUser createUser;

                if (AuthTokenUtils.IsLegacyAuthToken(authToken))
                {
                    var url = SDBaseUrl + "SDUser/CreateGuestUser";

                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Method = "POST";
                    request.Accept = "application/json";
                    request.ContentType = "application/json";
                    request.Timeout = 3600000;
                    request.Headers.Add("ApiKey", ApiKey);
                    request.Headers.Add("SDAuthToken", authToken);

                    SetPostData(ref request, Serializer.Serialize(GuestToCreate));

                    var response = (HttpWebResponse)request.GetResponse();

                    // Get the stream containing content returned by the server.
                    // The using block ensures the stream is automatically closed.
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        createUser = Serializer.Deserialize<SdGuestUser>(sr.ReadToEnd(), "/json");
                    }

                    response.Close();
                }
                else
                {
                    createUser = UtopiaToSDUser.CreateGuestUser(authToken, GuestToCreate);
                }
                return createUser;
            }
            catch (WebException wexc)
            {
                DebugLogger.WriteLine("SecureDrawerApi", "CreateGuestUser()");
                var comments = GetExceptionDescription(wexc);
                DebugLogger.WriteExceptionWithComments(wexc, comments);
                throw new FaultException<AldenoServerError>(new AldenoServerError(AldenoServerError.ErrorCode.InternalServerError), comments);
            }
        }

        #endregion

        /// <summary>
        /// The whole file is read into memory as a list of chunks, each at most chunkSize bytes,
        /// with the last one shorter. For example, a 10-byte file with chunkSize 4 gives chunks of
        /// 4, 4 and 2 bytes. An empty file gives an empty list. instancePort is not used.
        /// </summary>
        private static List<byte[]> FileToArrayChunked(int instancePort, String filePath, int chunkSize)
        {
            Stream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            List<byte[]> Chunks = new List<byte[]>();

            int offset = 0;
            int bytesToRead = chunkSize;
            byte[] buffer = new byte[chunkSize];

            while (offset < fileStream.Length)
            {

                if (offset + chunkSize > fileStream.Length)
                {
                    bytesToRead = (int)(fileStream.Length - offset);
                    buffer = new byte[bytesToRead];
                }
                else
                {
                    buffer = new byte[bytesToRead];
                }

                // The return value of Read is ignored, and the loop assumes every call fills the
                // buffer.
                fileStream.Read(buffer, 0, bytesToRead);

                Chunks.Add(buffer);

                offset += bytesToRead;
            }

            fileStream.Close();

            return Chunks;
        }

        /// <summary>
        /// The body is UTF-8 encoded, and ContentLength is set to the byte count, not the character
        /// count, before the stream is opened. Once the request stream has been requested, the
        /// length cannot be changed.
        /// </summary>
        private static void SetPostData(ref HttpWebRequest request, string PostData)
        {
            var data = Encoding.UTF8.GetBytes(PostData);

            request.ContentLength = data.Length;

            var postStream = request.GetRequestStream();
            postStream.Write(data, 0, data.Length);

            postStream.Close();
        }

        /// <summary>
        /// This overload only marks the POST as having no body; it never opens the request stream.
        /// </summary>
        private static void SetPostData(ref HttpWebRequest request)
        {
            request.ContentLength = 0;
        }

        private static string GetResponseString(HttpWebRequest request)
        {
            // Every double quote is removed, not just the outer ones. This unwraps a JSON string
            // reply such as "\"abc\"" into abc, but it would also strip quotes found inside the
            // value.
            return GetResponseRaw(request).Replace("\"", "");
        }

        private static string GetResponseRaw(HttpWebRequest request)
        {
            var responseContentString = "";
            var httpWebResponse = request.GetResponse() as HttpWebResponse;
            using (var responseReader = new StreamReader(httpWebResponse.GetResponseStream()))
            {
                responseContentString = responseReader.ReadToEnd();
            }
            httpWebResponse.Close();
            return responseContentString;
        }
    }
}
