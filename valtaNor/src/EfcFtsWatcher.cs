/*
 * Watches the indexer from its own thread and restarts it when LastPulse has not changed across a
 * 10-second sleep. The indexer pulses at least once per one-second pass and every 50 ms while a
 * job runs. An unchanged value therefore means its loop is stuck or its thread has ended.
 */
using System;
using System.Linq;
using System.Threading;
using efcCore.Util;

namespace valtaNor
{
    // watches the indexer (in another thread) to see if activity is detected.
    // if something happens that the indexer doesn't recover from, it will restart it...
    // the watcher performs the check every few seconds
    public class EfcFtsWatcher
    {
        private int _intervalSeconds = 10;
        public EfcFtsIndexer Indexer { get; set; }

        private DateTime lastPulse;
        
        public EfcFtsWatcher(EfcFtsIndexer indexer)
        {
            Indexer = indexer;
        }

        private Thread _workingThread;
        public void Start()
        {
            if (_workingThread == null || !_workingThread.IsAlive)
            {
                Stop();

                _workingThread = new Thread(DoWatching);
                _workingThread.IsBackground = true;
                _workingThread.Start();
            }
        }
        public void Stop()
        {
            if (_workingThread != null)
            {
                if (_workingThread.IsAlive)
                {
                    _workingThread.Abort();
                }
                _workingThread = null;
            }
        }

        private void DoWatching()
        {
            while (true)
            {
                try
                {
                    lastPulse = Indexer.LastPulse;
                    Thread.Sleep(_intervalSeconds * 1000);
                    
                    // check if the indexer's thread is ok
                    if (!IsIndexerAlive())
                    {
                        RestartIndexer();
                    }
                }
                catch (ThreadAbortException)
                {
                    // An abort from Stop must end this thread, so it is rethrown instead of being
                    // logged like other errors.
                    throw;
                }
                catch (Exception exc)
                {
                    DebugLogger.WriteExceptionWithComments(exc, "EfcFtsWatcher.DoWatching");
                }
            }
        }

        private void RestartIndexer()
        {
            if (Indexer != null)
            {
                Indexer.Stop();
                // Stop aborts the old thread. Start then creates a new thread only if the old one
                // is no longer alive.
                Thread.Sleep(1000);
                Indexer.Start();
            }
        }

        private bool IsIndexerAlive()
        {
            // The raw tick counts are compared, so any pulse during the sleep counts as alive.
            return !(Indexer.LastPulse.Ticks == lastPulse.Ticks);
        }
    }
}
