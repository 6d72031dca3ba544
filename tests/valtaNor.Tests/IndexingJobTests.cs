/*
 * Runs each job of the indexing service through the public Start and Stop of the manager, indexer
 * and watcher. Private fields and methods are reached by reflection only to set timers, grab
 * threads or invoke a single step. Tests seed documents with AddDoc and let a real worker thread
 * run until a queue condition holds, with WaitFor failing the test after 30 seconds. They then
 * check index.txt entries and FtsQueue rows. Stop is given the thread field name so it can join
 * the thread before Dispose deletes the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using efcCore.Settings;
using valtaNor;
using Xunit;

namespace valtaNor.Tests
{
    /// <summary>One test per job of the indexing service, through the classes as it joins them.</summary>
    public class IndexingJobTests : ServiceTest
    {
        [Theory]
        [InlineData("1", "1", true)]
        [InlineData("0", "1", false)]
        [InlineData("1", "0", false)]
        public void Manager_StartsTheIndexerOnlyWhenScheduled(string enabled, string alwaysOn, bool indexed)
        {
            // The window covers the next two hours, so the current hour is outside it and only
            // FullTextAlwaysOn can let the indexer run. Disabled indexing blocks it either way.
            Setting("FullTextIndexingEnabled", enabled);
            Setting("FullTextAlwaysOn", alwaysOn);
            var hour = DateTime.Now.Hour;
            Setting("FullTextStartHour", ((hour + 1) % 24).ToString());
            Setting("FullTextEndHour", ((hour + 2) % 24).ToString());
            AddDoc(1, "a.txt", "alpha");

            var manager = new EfcFtsManager();
            manager.Start();
            if (indexed)
            {
                // When indexing is expected, the test waits for the queue to drain; otherwise it
                // waits a fixed 2 seconds in which a wrongly started run could index.
                WaitFor(() => Fresh() == 0);
            }
            else
            {
                Thread.Sleep(2000);
            }
            var watcher = Field(manager, "watcher").GetValue(manager);
            var indexer = Field(manager, "indexer").GetValue(manager);
            // The threads are read before Stop so they can still be joined afterwards; either may
            // be null.
            var threads = new[] { (Thread)Field(watcher, "_workingThread").GetValue(watcher), (Thread)Field(indexer, "workerThread").GetValue(indexer) };
            Stop(manager, "workerThread");

            // Each thread must end within 10 seconds of stopping the manager, so stopping it is
            // expected to stop its watcher and indexer too.
            Assert.All(threads, t => Assert.True(t == null || t.Join(10000)));

            Assert.Equal(indexed, Entry(1) != null);
            Assert.Equal(indexed ? 0 : 1, Fresh());
        }

        [Fact]
        public void Indexer_IndexesAQueuedBatchWithWordsAndFields()
        {
            // Folder 1 has no file and document 2 sits under it, so the batch holds one
            // placeholder and one read file.
            AddDoc(1, "Reports", null, type: 1);
            AddDoc(2, "q1.txt", "Revenue grew in the north-east", parent: 1);
            Sql("INSERT INTO DocProfileAttributes VALUES (2, 7, 'Acme')");

            RunIndexer();

            // The text is lowercased, and the hyphen acts as a separator.
            Assert.Equal("revenue grew in the north east", Words(2));
            Assert.Contains("*DisplayName\t q1.txt\n*ParentID\t 1\n*DocType\t 2\n", Entry(2));
            Assert.Contains("*LogicalPath\t Finance Reports q1.txt\n*7\t Acme\n", Entry(2));
            Assert.Equal("nodatafolderordrawer", Words(1));
            // Both items leave the queue once indexed, the folder included.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM FtsQueue"));
        }

        [Fact]
        public void Indexer_KeepsOnlyFailedItemsWithTheirErrors()
        {
            AddDoc(1, "ok.txt", "fine");
            // Priority 2 shows that a failed item is kept at priority 1 with ErrorCount 1 and a
            // message naming the missing path twice.
            var missing = AddDoc(2, "gone.txt", "x", priority: 2);
            File.Delete(missing);

            RunIndexer();

            Assert.Null(QueueRow(1));
            Assert.Equal("1|1|Could not read the file '" + missing + "'. - Could not find file \"" + missing + "\"", QueueRow(2));
            Assert.NotNull(Entry(1));
            Assert.Null(Entry(2));
        }

        [Fact]
        public void Indexer_RetriesAnUnreadableDocumentOnceAsPlaceholder()
        {
            var path = AddDoc(1, "bad.txt", "");
            // The first read fails on these bytes, so the retry indexes a placeholder that still
            // carries the regular fields.
            File.WriteAllBytes(path, new byte[] { 0xC3, 0x28, 0x41 });

            RunIndexer();

            Assert.Equal("nodataindexwithdummyfile", Words(1));
            Assert.Contains("*DisplayName\t bad.txt", Entry(1));
            // The item stays queued with its error even though a placeholder entry was written.
            Assert.StartsWith("1|1|Cannot read ", QueueRow(1));
        }

        [Fact]
        public void Indexer_RecoversFromACrashLoggedByTheLastRun()
        {
            var path = AddDoc(1, "a.txt", "alpha");
            // The crash log names document 1's stored path, as a previous run would leave it.
            File.WriteAllText("ftcCrashHandler.log", path + Environment.NewLine);

            RunIndexer();

            // Recovery is expected to write a line naming the document to debug.log under Root and
            // to delete the crash log, and the document is still indexed afterwards.
            Assert.Contains("crashed. Doc Id: 1", File.ReadAllText(Path.Combine(Root, "debug.log")));
            Assert.False(File.Exists("ftcCrashHandler.log"));
            Assert.Equal("alpha", Words(1));
        }

        [Fact]
        public void Indexer_RemovesTheListedFilesBeforeTheNextBatch()
        {
            AddDoc(1, "a.txt", "alpha");
            AddDoc(2, "b.txt", "beta");
            RunIndexer();
            // Entries to remove are listed by their index path from GetFtsItemFilePath.
            aldenoFtsFileListToRemove.Instance.AddFilesToRemoved(new List<string> { efcFtsItemHelper.GetFtsItemFilePath(1) });

            // This new queued document gives the second RunIndexer something to wait for. Without
            // a fresh row, WaitFor returns at once.
            AddDoc(3, "c.txt", "gamma");
            RunIndexer();

            Assert.Null(Entry(1));
            Assert.Equal("beta", Words(2));
            Assert.Equal("gamma", Words(3));
            Assert.False(File.Exists(aldenoFtsFileListToRemove.Instance.FtsRemovedDocsFilePath));
        }

        [Fact]
        public void Indexer_ReindexesAllCabinetsWhenRequired()
        {
            // Priority 0 keeps both documents out of the queue, so the default wait would end at
            // once. The custom condition waits until the reindex has queued and indexed both.
            AddDoc(1, "a.txt", "alpha", priority: 0);
            AddDoc(2, "Folder", null, priority: 0, type: 1);
            Setting("FullTextReindexRequired", "1");

            RunIndexer(() => Entry(1) != null && Entry(2) != null && Fresh() == 0);

            // The flag is expected to be cleared both in the cached settings and in the database
            // row.
            Assert.False(ServerSettings.Instance.FullTextReindexRequired);
            Assert.Equal("0", Scalar("SELECT Value FROM ServerSettings WHERE Name = 'FullTextReindexRequired'"));
            Assert.Equal("alpha", Words(1));
            Assert.Equal("nodatafolderordrawer", Words(2));
        }

        [Theory]
        [InlineData(25)]
        [InlineData(1)]
        public void Indexer_RemovesDeletedDocsAndCompressesAtNightOncePerDay(int hoursSinceLast)
        {
            AddDoc(2, "b.txt", "beta");
            AddDoc(1, "a.txt", "alpha");
            RunIndexer();
            Sql("UPDATE Docs SET IsDeleted = 1 WHERE DocID = 1");
            var indexer = new EfcFtsIndexer();
            // lastCompression is set back by the case's hours so the once-per-day check can be
            // driven without waiting.
            Field(indexer, "lastCompression").SetValue(indexer, DateTime.Now.AddHours(-hoursSinceLast));

            Call(indexer, "RunCompressIndexSchedule");

            // The pass is expected only when at least 24 hours have passed and the hour is 3 or
            // earlier. For example, 25 hours back at hour 2 removes deleted document 1, while 1
            // hour back never does.
            var ran = hoursSinceLast >= 24 && DateTime.Now.Hour <= 3;
            Assert.Equal(ran, Entry(1) == null);
            // Document 2 is not deleted, so its entry survives either way.
            Assert.Equal("beta", Words(2));
        }

        [Fact]
        public void Watcher_RestartsAStalledIndexer()
        {
            AddDoc(1, "a.txt", "alpha");
            // The indexer is never started here; only the watcher can start it.
            var indexer = new EfcFtsIndexer();
            var watcher = new EfcFtsWatcher(indexer);
            // _intervalSeconds is cut to 2 so the restart happens well within the 30-second
            // WaitFor limit.
            Field(watcher, "_intervalSeconds").SetValue(watcher, 2);

            watcher.Start();
            try
            {
                WaitFor(() => Fresh() == 0);
            }
            finally
            {
                // Both are stopped in finally so the threads end before Dispose deletes the root,
                // even when the wait times out.
                Stop(watcher, "_workingThread");
                Stop(indexer, "workerThread");
            }

            Assert.Equal("alpha", Words(1));
        }

        [Fact]
        public void Indexer_ReadsContentOnlyForWhitelistedExtensions()
        {
            AddDoc(1, "a.csv", "alpha,beta");
            AddDoc(2, "a.pdf", "gamma");

            RunIndexer();

            // The comma acts as a separator, so the .csv gives two words, while the .pdf is not
            // read and gets the placeholder.
            Assert.Equal("alpha beta", Words(1));
            Assert.Equal("nodatafolderordrawer", Words(2));
        }
    }
}
