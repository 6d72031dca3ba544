using System.Collections.Generic;
using System.Linq;

using efcCore.Classes;
using efcServerDataAccess;
using efcCore.Util;
using System.IO;

namespace valtaNor
{
    /// <summary>
    /// Checks for previous crashes and adds error to queue item
    /// </summary>
    public class efcFtcCrashHandler
    {
        #region Private Variables
        private static efcFtcCrashHandler instance;
        private object lockObj = new object();
        /// <summary>
        /// The relative name resolves against the process's current directory, so the startup check
        /// only finds a log written from the same working directory.
        /// </summary>
        private const string crashLogPath = "ftcCrashHandler.log";
        private const string errorMessage = "Unhandled exception. sybeLix 5 Indexing Service crashed.";
        #endregion Private Variables

        public static efcFtcCrashHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new efcFtcCrashHandler();
                }

                return instance;
            }
        }

        private string CrashLogPath
        {
            get
            {
                return crashLogPath;
            }
        }

        /// <summary>
        /// Checks for a previous crash
        /// </summary>
        /// <returns></returns>
        private bool IsPreviousCrashFound()
        {
            if (File.Exists(CrashLogPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the queue item from  the queue that we know crashed last time
        /// </summary>
        /// <param name="queue"></param>
        /// <returns></returns>
        private EfcFtsQueueItem GetCrashedQueueItem(List<EfcFtsQueueItem> queue)
        {
            string crashedFilePath = GetCrashedFilePath();
            if (string.IsNullOrEmpty(crashedFilePath))
            {
                return null;
            }

            // The match is an exact, case-sensitive comparison with the line written by
            // AddItemToCrashLog. If no item matches, this returns null.
            return queue.Where(item => item.FilePath == crashedFilePath).FirstOrDefault();
        }

        /// <summary>
        /// Gets the file path that crashed
        /// </summary>
        /// <returns></returns>
        private string GetCrashedFilePath()
        {
            string path = "";
            // File.OpenText throws if the log is missing, so callers must check File.Exists first.
            using (StreamReader sr = File.OpenText(CrashLogPath)) 
            {
                // Only the first line is read. AddItemToCrashLog overwrites the log each time, so
                // it holds a single path. An empty log gives null here.
                path = sr.ReadLine();
                sr.Close();
            }

            return path;
        }

        /// <summary>
        /// Sets the queue item error incrementing the error count
        /// </summary>
        /// <param name="item"></param>
        private void SetCrashedQueueItemError(EfcFtsQueueItem item)
        {
            item.ErrorCount++;
            item.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Checks if crash happened previously, if it did, try to retrieve the 
        /// file path and add an error to the queue item
        /// If the queue no longer has the item, or the file path is empty we can just
        /// remove the log file
        /// Note
        /// This method should be the first thing ran when the process starts
        /// The error will then be shown in the UI and the file can then be reindexed
        /// </summary>
        /// <param name="queue"></param>
        public void HandlePreviousCrashIfExists(List<EfcFtsQueueItem> queue)
        {
            // ClearPreviousCrash takes the same lock again. This works because Monitor locks are
            // reentrant on the same thread.
            lock(lockObj)
            {
                if (IsPreviousCrashFound())
                {
                    EfcFtsQueueItem crashedItem = GetCrashedQueueItem(queue);
                    if (crashedItem != null)
                    {
                        SetCrashedQueueItemError(crashedItem);
                        // The save happens before the log is deleted. If the save throws, the log
                        // stays and the next start retries.
                        efcServerDataAccess.FtsQueue.Instance.SaveQueueItem(crashedItem);
                        DebugLogger.WriteLine("aldenoFtcCrashHandler.HandlePreviousCrashIfExists", string.Format("Unhandled exception. sybeLix 5 Indexing Service crashed. Doc Id: {0}", crashedItem.DocID));
                    }
                    
                    // The log is cleared even when no queue item matched, so a stale path cannot
                    // mark an item on a later start.
                    ClearPreviousCrash();
                }
            }
        }

        /// <summary>
        /// removes the old crash log file if it exists
        /// </summary>
        public void ClearPreviousCrash()
        {
            lock (lockObj)
            {
                if (File.Exists(CrashLogPath))
                {
                    File.Delete(CrashLogPath);
                }
            }
        }

        /// <summary>
        /// Adds item to crash log so we know which file crashed, if we crash we can then retrieve the file path and add an error to the queue item
        /// Clears out the previous log if one exists so the logs will always only have a single item in it
        /// </summary>
        /// <param name="item"></param>
        public void AddItemToCrashLog(EfcFtsQueueItem item)
        {
            lock (lockObj)
            {
                // File.CreateText truncates any existing log, so only the most recent path is
                // kept.
                using (StreamWriter sw = File.CreateText(CrashLogPath))
                {
                    sw.WriteLine(item.FilePath);
                    sw.Close();
                }
            }
        } 
    }
}
