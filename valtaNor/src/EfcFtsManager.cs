/*
 * Checks every 5 seconds whether full-text indexing should run, and starts or stops the indexer
 * and its watcher from one background thread. The indexer starts before the watcher and stops
 * after it. That order means the watcher is never left checking a stopped indexer, which it would
 * otherwise restart.
 */
using efcCore.Settings;
using efcCore.Util;
using efcServerDataAccess;
using System;
using System.Threading;

namespace valtaNor
{
    public class EfcFtsManager
    {
        private EfcFtsIndexer indexer;
        private EfcFtsWatcher watcher;

        private int intervalSeconds = 5;
        private Thread workerThread;
        
        public EfcFtsManager()
        {
            EfcServerDataMaster.InitializeDAOInstances();
            
            indexer = new EfcFtsIndexer();
            watcher = new EfcFtsWatcher(indexer);
        }

        public void Start()
        {
            // Starting always stops the old manager thread and both workers first.
            Stop();

            workerThread = new Thread(ManageService);
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        public void Stop()
        {
            if (workerThread != null)
            {
                if (workerThread.IsAlive)
                {
                    workerThread.Abort();
                }
                workerThread = null;
            }
            watcher.Stop();
            indexer.Stop();
        }

        private bool ShouldBeRunning()
        {
            if (ServerSettings.Instance.FullTextIndexingEnabled)
            {
                if (ServerSettings.Instance.FullTextAlwaysOn)
                {
                    return true;
                }
                else
                {
                    var startHour = ServerSettings.Instance.FullTextStartHour;
                    var delta = ServerSettings.Instance.FullTextEndHour - startHour;
                    // Outside always-on mode, the window starts at the start hour and lasts delta
                    // hours. An end hour at or before the start wraps past midnight. For example,
                    // with start 22 and end 6, delta −16 becomes 8. At 02:00, today's 22:00 is
                    // still ahead, so the window runs from yesterday 22:00 to today 06:00, giving
                    // true. Equal hours give a full 24-hour window.
                    int hoursToAdd = delta > 0 ? delta : delta + 24;
                    var currentDateTime = DateTime.Now;
                    var startDateTime = new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, startHour, 0, 0);
                    if (currentDateTime < startDateTime)
                    {
                        startDateTime = startDateTime.AddDays(-1);
                    }
                    var endDateTime = startDateTime.AddHours(hoursToAdd);
                    
                    return currentDateTime >= startDateTime && currentDateTime <= endDateTime;
                }
            }
            return false;
        }
        private void ManageService()
        {
            while (true)
            {
                try
                {
                    if (ShouldBeRunning())
                    {
                        // Both Start methods create a thread only when none is alive, so calling
                        // them on every pass just keeps the workers running.
                        indexer.Start();
                        Thread.Sleep(100);
                        watcher.Start();
                    }
                    else
                    {
                        watcher.Stop();
                        Thread.Sleep(100);
                        indexer.Stop();
                    }

                    Thread.Sleep(intervalSeconds * 1000);
                }
                catch (ThreadAbortException) { }
                catch(Exception exc)
                {
                    DebugLogger.WriteExceptionWithComments(exc, "EfcFtsManager.ManageService");
                }
            }
        }
    }
}
