using System;
using System.Collections.Generic;
using System.Linq;
using efcCore.Ext;
using System.IO;
using efcCore.Util;
using System.Threading;

namespace valtaNor
{
    /// <summary>
    /// This class works with the list of files that the web agent/UI has asked the indexing service to remove,
    /// (because the UI has removed them from teh system) 
    /// so the indexing service can remove them
    /// </summary>
    public class aldenoFtsFileListToRemove
    {
        readonly string ftsRemovedDocsFilename = "ftsfilelist.txt";
        /// <summary>
        /// The mutex is named, so every process using this name serialises access to the shared
        /// list file.
        /// </summary>
        readonly string fileMutexName = "ftsRemoveMutex";

        private static aldenoFtsFileListToRemove instance;
        private aldenoFtsFileListToRemove() { }

        public static aldenoFtsFileListToRemove Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new aldenoFtsFileListToRemove();
                }

                return instance;
            }
        }

        public string FtsRemovedDocsFilePath
        {
            get
            {
                // The path is rebuilt from the index location on every access.
                return Path.Combine(DirectoryExt.GetFtsIndexLocation(), ftsRemovedDocsFilename);
            }
        }

        public string FileMutexName
        {
            get { return fileMutexName; }
        }

        /// <summary>
        /// Adds file path to file to remove from indexes
        /// </summary>
        /// <param name="filenames"></param>
        private void AddFilesToRemovedInternal(List<string> filenames)
        {
            try
            {
                // A null or empty list returns early, so the file is not created or opened.
                if (filenames == null || filenames.Count == 0)
                {
                    return;
                }

                // Append mode creates the file if it is missing and adds one path per line at the
                // end.
                using (FileStream fs = new FileStream(FtsRemovedDocsFilePath, FileMode.Append))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        foreach (string filename in filenames)
                        {
                            sw.WriteLine(filename);
                        }
                        sw.Close();
                    }
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers are not told the paths were not
                // written.
                DebugLogger.WriteExceptionWithComments(ex, "Attempting to add file to fts removed list");
            }
        }
        
        /// <summary>
        /// Adds file path to file to remove from indexes  (with mutex)
        /// </summary>
        /// <param name="filenames"></param>
        public void AddFilesToRemoved(List<string> filenames)
        {
            using (Mutex mx = new Mutex(false, fileMutexName))
            {
                // If the mutex is not acquired within 1000 ms, the paths are dropped without being
                // written.
                if (!mx.WaitOne(1000))
                {
                    return;
                }

                AddFilesToRemovedInternal(filenames);

                // The release is reached because the internal method catches its own exceptions.
                mx.ReleaseMutex();
                mx.Close();
            }
        } 
        
    }
}
