/*
 * Runs the indexing worker thread. Each pass takes a batch of queue items, lists their documents
 * for removal from the index, ensures the index exists, and runs a dtSearch add job fed by
 * EfcFtsDataContext. Afterwards, cleanly indexed items are deleted from the queue and failed ones
 * are saved back. Each pass then requeues every cabinet when a reindex is requested, and in the
 * early morning it removes deleted documents and compresses the index. LastPulse is refreshed
 * throughout, including every 50 ms while a job runs on its own thread, so a watcher can tell a
 * stalled loop from a busy one.
 */
using dtSearch.Engine;
using efcCore.Classes;
using efcCore.Data;
using efcCore.Ext;
using efcCore.Commands;
using efcCore.Util;
using efcCore.Settings;
using efcCore.Install;
using draleRio;
using draleRio.Utils;
using efcServerDataAccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace valtaNor
{
    public class EfcFtsIndexer
    {
        /// <summary>
        /// Written by the worker thread and read from another thread to detect a stall.
        /// </summary>
        public DateTime LastPulse { get; set; }
        /// <summary>
        /// Read once at construction and shared with every data source built for a batch.
        /// </summary>
        public HashSet<string> IndexWhiteList { get; set; }
        private int sleepTimeSeconds = 1;
        /// <summary>
        /// The minimum gap between compressions is 24 × 60 = 1440 minutes, one day.
        /// </summary>
        private int compressionPeriodInMinutes = 24 * 60;
        private DateTime lastCompression;
        private Thread workerThread;

        public EfcFtsIndexer()
        {
            LastPulse = DateTime.Now;
            // Because the compression clock starts at construction, the first compression comes no
            // sooner than one day after startup.
            lastCompression = DateTime.Now;

            loadWhiteList();
        }

        private List<EfcFtsQueueItem> GetItemsToIndex()
        {
            // The batch size comes from the server's FullTextJobSize setting.
            return FtsQueue.Instance.GetQueueItems(ServerSettings.Instance.FullTextJobSize, false);
        }

        private void CompleteItemsProcessing(List<EfcFtsQueueItem> items)
        {
            // GetNextDoc clears ErrorMessage on success, so items with an empty message are
            // deleted from the queue. Items with an error stay queued at Normal priority with
            // their ErrorCount. The passed list is trimmed to those remaining items as a side
            // effect.
            var toBeRemoved = new List<EfcFtsQueueItem>();
            foreach(var item in items)
            {
                Pulse();
                if (string.IsNullOrEmpty(item.ErrorMessage))
                {
                    toBeRemoved.Add(item);
                }
                else
                {
                    // push error items down in priority
                    item.Priority = EfcQueuePriority.Normal;
                }
            }

            if (toBeRemoved.Count > 0)
            {
                FtsQueue.Instance.DeleteQueueItems(toBeRemoved);

                toBeRemoved.ForEach(i => items.Remove(i));
            }

            if (items.Count > 0)
            {
                FtsQueue.Instance.SaveQueueItems(items);
            }

            // The batch is finished, so the crash record of its last item is cleared.
            efcFtcCrashHandler.Instance.ClearPreviousCrash();
        }

        private void EnsureIndexExists()
        {
            // Check if the index is created
            var indexPath = DirectoryExt.GetFtsIndexLocation();
            // An index that cannot be opened counts as missing, and a create-only job then builds
            // an empty one at the configured location.
            if (!DoesIndexExist(indexPath))
            {
                // Force an index creation
                using (var indexJob = new IndexJob())
                {
                    indexJob.ActionCreate = true;
                    indexJob.ActionAdd = false;
                    indexJob.IndexPath = indexPath;
                    indexJob.Execute();
                }
            }
        }

        private static bool DoesIndexExist(string indexPath)
        {
            using (var wordListBuilder = new WordListBuilder())
            {
                // Opening the index with a word list builder serves only as an existence check,
                // and the builder is disposed at once.
                return wordListBuilder.OpenIndex(indexPath);
            }
        }

        private void RunCompressIndexSchedule()
        {
            var hour = DateTime.Now.Hour;
            // Runs only when the local hour is 0 to 3 and at least a day has passed since the last
            // compression. For example, after a compression at 01:10, the next one can run no
            // earlier than 01:10 the following night.
            if (hour >= 0 && hour <= 3 && DateTime.Now - lastCompression >= new TimeSpan(0, compressionPeriodInMinutes, 0))
            {
                // Every deleted document is listed for removal before compressing, through the
                // same list-and-mutex path the batches use.
                var queueItems = GetAllDeletedItems();
                // try remove deleted files
                RemoveDeletedFilesDirectly(queueItems);
                
                // compress index
                CompressIndex();

                lastCompression = DateTime.Now;
            }
        }

        private List<EfcFtsQueueItem> GetAllDeletedItems()
        {
            return DocDAO.Instance.GetAllDeletedDocs().Select(d => new EfcFtsQueueItem(d.DocID, d.DocPath)).ToList();
        }

        private void CompressIndex()
        {
            var indexPath = DirectoryExt.GetFtsIndexLocation();
            if (DoesIndexExist(indexPath))
            {
                using (var job = new IndexJob())
                {
                    job.ActionCompress = true;
                    job.IndexPath = indexPath;

                    // The job runs on its own thread while this thread polls every 50 ms and
                    // pulses each time, so the watcher does not restart the indexer during a long
                    // compression.
                    job.ExecuteInThread();
                    var p = new IndexProgressInfo();
                    while (!job.IsThreadDone(50, p))
                    {
                        Pulse();
                    }
                }
            }
        }

        // It is not safe to remove deleted files directly when the indexing job is still running
        // Use RemoveDeletedFilesDirectly if the the idexing job is running 
        private void RemoveDeletedFiles(string deletedFilesFilePath = null)
        {
            try
            {
                // try remove deleted files
                var indexPath = DirectoryExt.GetFtsIndexLocation();
                if (DoesIndexExist(indexPath))
                {
                    using (var job = new IndexJob())
                    {
                        // Without a list file, the job removes deleted documents in general. With
                        // one, it removes only the documents named in that file, and the file is
                        // deleted after the job.
                        if (string.IsNullOrEmpty(deletedFilesFilePath))
                        {
                            job.ActionRemoveDeleted = true;
                        }
                        else
                        {
                            job.ToRemoveListName = deletedFilesFilePath;
                            job.ActionRemoveListed = true;
                        }
                        job.IndexPath = indexPath;

                        job.ExecuteInThread();
                        var p = new IndexProgressInfo();
                        while (!job.IsThreadDone(50, p))
                        {
                            Pulse();
                        }
                    }
                }

                // delete list file
                if (File.Exists(deletedFilesFilePath))
                {
                    File.Delete(deletedFilesFilePath);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so removal problems never stop the indexing
                // loop. The list file is kept if an exception occurs before it is deleted.
                DebugLogger.WriteExceptionWithComments(ex, "Remove deleted files");
            }
        }

        private void RemoveDeletedFilesDirectly(List<EfcFtsQueueItem> queueItems)
        {
            // Each document maps to its temporary .fts path, because that path is the DocName
            // under which the data source indexed it.
            var fileList = queueItems.Select(item => efcFtsItemHelper.GetFtsItemFilePath(item.DocID)).ToList();
            aldenoFtsFileListToRemove.Instance.AddFilesToRemoved(fileList);
            // No list file means there is nothing to remove.
            if (!File.Exists(aldenoFtsFileListToRemove.Instance.FtsRemovedDocsFilePath))
            {
                return;
            }
            // The named mutex guards the shared list file. If the mutex is not acquired within 5
            // seconds, removal is skipped for this pass and the list stays for a later call.
            using (Mutex mutex = new Mutex(false, aldenoFtsFileListToRemove.Instance.FileMutexName))
            {
                try
                {
                    if (!mutex.WaitOne(5000))
                    {
                        return;
                    }

                    RemoveDeletedFiles(aldenoFtsFileListToRemove.Instance.FtsRemovedDocsFilePath);
                    mutex.ReleaseMutex();
                }
                catch (Exception ex)
                {
                    DebugLogger.WriteExceptionWithComments(ex, "RemoveDeletedFilesDirectly");
                }
                finally
                {
                    mutex.Close();
                }
            }
        }

        private void Pulse()
        {
            LastPulse = DateTime.Now;
        }

        private void loadWhiteList()
        {
            IndexWhiteList = new HashSet<string>();
            try
            {
                // The whitelist file lives in the server install directory, one extension per
                // line. Lines are taken verbatim, so each must match Path.GetExtension output
                // exactly, dot included. Matching is case-sensitive under the default comparer. A
                // missing file leaves the set empty, so only documents with OCR text get their
                // real content.
                var fileName = Path.Combine(EfcInstalls.Instance.Server.InstallDir, "IndexingExtensionsWhiteList.txt");

                if (File.Exists(fileName))
                {
                    var lines = File.ReadAllLines(fileName);
                    foreach (var line in lines)
                    {
                        if (!IndexWhiteList.Contains(line))
                        {
                            IndexWhiteList.Add(line);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DebugLogger.WriteExceptionWithComments(exc, "Loading Index White List.");
            }
        }

        public void Start()
        {
            // A thread is created only when none is alive, so the manager's repeated Start calls
            // have no effect while the worker runs. Stop first drops a finished thread's
            // reference.
            if (workerThread == null || !workerThread.IsAlive)
            {
                Stop();

                workerThread = new Thread(RunIndexer);
                workerThread.IsBackground = true;
                workerThread.Start();
            }
        }

        public void Stop()
        {
            if (workerThread != null)
            {
                if (workerThread.IsAlive)
                {
                    // The abort surfaces in RunIndexer as a ThreadAbortException. The catch there
                    // logs it, and the runtime then re-raises it, which ends the thread.
                    workerThread.Abort();
                }
                workerThread = null;
            }
        }

        private void ReindexAllCabinets()
        {
            if (!ServerSettings.Instance.FullTextIndexingEnabled)
            {
                return;
            }

            try
            {
                // Every cabinet's documents are queued again. Documents without a DocPath get an
                // empty FilePath, so the data source indexes a placeholder carrying just their
                // fields. Pulses between the steps keep the watcher informed during a large
                // reindex.
                var cabinets = CabinetDAO.Instance.GetAllCabinets(GetCabinetsOption.All);
                Pulse();
                foreach (var curCabinet in cabinets)
                {
                    var cabinetDocs = DocDAO.Instance.GetAllDocsByCabinet(curCabinet.CabinetID, DocType.Root, false, 0L, long.MaxValue);
                    var cabinetDataPath = FileManager.GetFileDataPath(curCabinet.CabinetID);
                    Pulse();
                    List<EfcFtsQueueItem> queueItems = cabinetDocs.ConvertAll<EfcFtsQueueItem>(i => new EfcFtsQueueItem(i.DocID, string.IsNullOrEmpty(i.DocPath) ? string.Empty : Path.Combine(cabinetDataPath, i.DocPath)));
                    Pulse();
                    FtsQueue.Instance.SaveQueueItems(queueItems);
                    Pulse();
                }
            }
            catch (Exception ex)
            {
                DebugLogger.WriteExceptionWithComments(ex, "Cannot reindex all cabinets");
            }
        }

        private void RunIndexer()
        {
            while (true)
            {
                Pulse();
                try
                {
                    var queueItems = GetItemsToIndex();
                    Pulse();
                    // Before the add job, the crash handler receives the batch, the batch's
                    // documents are listed for removal so their new entries replace the old ones,
                    // and the index is created if missing.
                    if (queueItems.Count > 0)
                    {
                        // check previous crash and deal with it if exists
                        efcFtcCrashHandler.Instance.HandlePreviousCrashIfExists(queueItems);

                        // Apply delete for all docs that needs to be removed
                        RemoveDeletedFilesDirectly(queueItems);

                        // Check if the index is created and do it if necessary
                        EnsureIndexExists();
                        
                        Pulse();
                        // Start the job so document entries get added to the index
                        using (var job = new IndexJob())
                        {
                            job.ActionAdd = true;
                            job.ActionCreate = false;
                            job.IndexPath = DirectoryExt.GetFtsIndexLocation();
                            job.AutoCommitIntervalMB  = 0;

                            // These options are saved as engine settings before the job runs.
                            // Filename and document-property fields are skipped, hyphens split
                            // words, binary content is filtered, and date recognition is on.
                            var op = new Options();
                            op.FieldFlags = FieldFlags.dtsoFfSkipFilenameField | FieldFlags.dtsoFfSkipDocumentProperties;
                            op.Hyphens = HyphenSettings.dtsoHyphenAsSpace;
                            op.BinaryFiles = BinaryFilesSettings.dtsoFilterBinary;
                            op.TitleSize = 0;
                            op.TextFlags = TextFlags.dtsoTfRecognizeDates;
                            op.Save();

                            // Each batch gets a fresh data source that shares the indexer's
                            // whitelist.
                            EfcFtsDataContext dataSource = new EfcFtsDataContext(queueItems);
                            dataSource.FileExtensionWhiteList = IndexWhiteList;
                            
                            if (dataSource.Rewind())
                            {
                                Pulse();

                                job.DataSourceToIndex = dataSource;
                                job.ExecuteInThread();
                                var p = new IndexProgressInfo();
                                // The job thread calls back into the data source. This thread only
                                // polls and pulses until the job finishes, then settles the item
                                // results.
                                while (!job.IsThreadDone(50, p))
                                {
                                    Pulse();
                                }

                                CompleteItemsProcessing(queueItems);
                            }
                        }
                    }

                    Pulse();
                    
                    // reindex
                    if (ServerSettings.Instance.FullTextReindexRequired)
                    {
                        // The flag is cleared before requeueing, so a reindex that fails is not
                        // retried automatically.
                        ServerSettings.Instance.FullTextReindexRequired = false;
                        ReindexAllCabinets();
                    }
                    
                    Pulse();

                    // delayed compress only on demand
                    RunCompressIndexSchedule();

                    Pulse();

                }
                catch (StackOverflowException stackExc)
                {
                    DebugLogger.WriteExceptionWithComments(stackExc, "RunIndexer.OuterException");
                }
                catch (ThreadAbortException taExc)
                {
                    // Exceptions are logged and the loop carries on after the pause. An abort from
                    // Stop is re-raised by the runtime at the end of this block and ends the
                    // thread.
                    DebugLogger.WriteExceptionWithComments(taExc, "RunIndexer.OuterException");
                }
                catch (Exception ex)
                {
                    DebugLogger.WriteExceptionWithComments(ex, "RunIndexer.OuterException");
                }
                // Pauses one second between passes, whether or not the queue had items.
                Thread.Sleep(sleepTimeSeconds * 1000);
            }
        }
    }
}
