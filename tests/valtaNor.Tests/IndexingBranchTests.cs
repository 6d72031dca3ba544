/*
 * Drives single branches of the indexing service against the per-test database and data root that
 * ServiceTest builds. Documents are queued with AddDoc, an EfcFtsIndexer runs until no error-free
 * queue row is left, and each document's block is read back from index.txt. Private steps such as
 * listed removal, full reindex and the schedule check are invoked by reflection, so one branch
 * runs alone. QueueRow gives "Priority|ErrorCount|ErrorMessage", so null means the item left the
 * queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using efcCore.Classes;
using efcServerDataAccess;
using valtaNor;
using Xunit;

namespace valtaNor.Tests
{
    /// <summary>The branches the indexing jobs rest on.</summary>
    public class IndexingBranchTests : ServiceTest
    {
        /// <summary>
        /// Only the lowercase .txt extension is read. An uppercase extension, an unknown extension
        /// and a document without a file all get the nodatafolderordrawer placeholder, and each
        /// still leaves the queue.
        /// </summary>
        [Theory]
        [InlineData("a.txt", "alpha beta", "alpha beta")]
        [InlineData("a.TXT", "alpha beta", "nodatafolderordrawer")]
        [InlineData("a.xyz", "alpha beta", "nodatafolderordrawer")]
        [InlineData("a.txt", null, "nodatafolderordrawer")]
        public void Content_IsReadOnlyForWhitelistedFiles_ElseAPlaceholder(string name, string content, string words)
        {
            AddDoc(1, name, content);

            RunIndexer();

            Assert.Equal(words, Words(1));
            Assert.Null(QueueRow(1));
        }

        [Fact]
        public void OcrText_IsIndexedWithTheFile_AndOnlyForItsDocument()
        {
            var scan = AddDoc(1, "scan.tif", "II*\0 image");
            // The OCR text sits in a sidecar named after the stored file plus .ocr, and it is used
            // only because HasOcrText is set on the next line.
            File.WriteAllText(scan + ".ocr", "Invoice 4711 from Acme");
            Sql("UPDATE Docs SET HasOcrText = 1 WHERE DocID = 1");
            AddDoc(2, "b.txt", "beta");

            RunIndexer();

            // Words are lowercased, and non-alphanumeric characters act as separators. The file's
            // letters come first and the OCR words follow; document 2 gains nothing from document
            // 1's sidecar.
            Assert.Equal("ii image invoice 4711 from acme", Words(1));
            Assert.Equal("beta", Words(2));
        }

        [Fact]
        public void ProfileAttributes_WithAValueBecomeFields()
        {
            AddDoc(1, "a.txt", "alpha");
            // Attribute 8 has an empty value, so it is expected to give no field, while 7 and 9
            // become "*7" and "*9" lines.
            Sql("INSERT INTO DocProfileAttributes VALUES (1, 7, 'Acme'), (1, 8, ''), (1, 9, 'Q1 2026')");

            RunIndexer();

            // The block is compared as a suffix: LogicalPath comes first, then the attributes with
            // values, then the words line.
            Assert.EndsWith("*LogicalPath\t Finance a.txt\n*7\t Acme\n*9\t Q1 2026\nwords\talpha", Entry(1));
        }

        [Theory]
        [InlineData(2, 3, "\n*LogicalPath\t Finance Reports 2026 a.txt\n")]
        [InlineData(2, 0, "\n*LogicalPath\t Finance a.txt\n")]
        [InlineData(1, 3, "\n*ProfileID\t 0\nwords\t")]
        public void LogicalPath_IsAFieldOfFilesOnly(int type, long parent, string expected)
        {
            // Priority 0 keeps folders 2 and 3 out of the queue, so only document 1 is indexed.
            AddDoc(2, "Reports", null, priority: 0, type: 1);
            AddDoc(3, "2026", null, priority: 0, parent: 2, type: 1);
            // With type 2 and parent 3, the path climbs through 3 and then 2, giving the cabinet
            // name, both folders and the name. Parent 0 gives only the cabinet and the name. A
            // type 1 document gets no LogicalPath, so ProfileID is followed directly by words.
            AddDoc(1, "a.txt", "alpha", type: type, parent: parent);

            RunIndexer();

            Assert.Contains(expected, Entry(1));
        }

        [Theory]
        [InlineData("missing file", "Could not read the file")]
        [InlineData("unreadable", "Cannot read ")]
        [InlineData("missing doc", "Error adding the fields of document 1.")]
        [InlineData("missing doc with its file", "Error adding the fields of document 1.")]
        public void ErroredItem_StaysQueuedAtNormalPriority(string fault, string message)
        {
            // Priority 3 lets the assertion show that the failed item is reset to priority 1 with
            // ErrorCount 1.
            var path = AddDoc(1, "a.txt", "alpha", priority: 3);
            if (fault == "missing file")
            {
                File.Delete(path);
            }
            if (fault == "unreadable")
            {
                // These bytes are expected to make the reader fail with a "Cannot read" message.
                File.WriteAllBytes(path, new byte[] { 0xFF, 0x41 });
            }
            if (fault.StartsWith("missing doc"))
            {
                // Both missing-doc cases delete the Docs row, and the plain one also blanks
                // FilePath. Both are expected to report the field error rather than a read error.
                Sql("DELETE FROM Docs");
            }
            if (fault == "missing doc")
            {
                Sql("UPDATE FtsQueue SET FilePath = ''");
            }

            RunIndexer();

            // StartsWith is used because each message continues with details such as the path.
            Assert.StartsWith("1|1|" + message, QueueRow(1));
        }

        [Fact]
        public void Retry_AsPlaceholderKeepsTheEngineError_AndTheBatchGoesOn()
        {
            var bad = AddDoc(1, "bad.txt", "");
            File.WriteAllBytes(bad, new byte[] { 0xC3, 0x28 });
            AddDoc(2, "b.txt", "beta");

            RunIndexer();

            // Only the text up to the first ": " is compared, because the engine's part varies.
            // The path named there is the index path from GetFtsItemFilePath, not the stored file
            // path.
            Assert.Equal("1|1|Cannot read " + efcFtsItemHelper.GetFtsItemFilePath(1) + ": ", QueueRow(1).Substring(0, QueueRow(1).IndexOf(": ") + 2));
            Assert.Equal("nodataindexwithdummyfile", Words(1));
            Assert.Equal("beta", Words(2));
            // The batch continues past the failed item: document 2 is indexed and leaves the
            // queue.
            Assert.Null(QueueRow(2));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CrashLog_MarksTheItemItNames_AndIsCleared(bool listed)
        {
            var a = AddDoc(1, "a.txt", "alpha");
            var b = AddDoc(2, "b.txt", "beta");
            // The crash log is read from the current directory, which ServiceTest sets to Root. It
            // holds either document 2's stored path or an unrelated line.
            File.WriteAllText("ftcCrashHandler.log", (listed ? b : "other") + Environment.NewLine);

            // Called directly with the queued items, so only crash handling runs and nothing is
            // indexed.
            efcFtcCrashHandler.Instance.HandlePreviousCrashIfExists(FtsQueue.Instance.GetQueueItems(10, false));

            Assert.Equal("1|0|", QueueRow(1));
            // Only the listed item gets ErrorCount 1 and the crash message, and the log is deleted
            // in both cases.
            Assert.Equal(listed ? "1|1|Unhandled exception. sybeLix 5 Indexing Service crashed." : "1|0|", QueueRow(2));
            Assert.False(File.Exists("ftcCrashHandler.log"));
        }

        [Fact]
        public void ListedRemoval_RemovesOnlyTheListedEntries_AndTheList()
        {
            AddDoc(1, "a.txt", "alpha");
            AddDoc(2, "b.txt", "beta");
            RunIndexer();
            var indexer = new EfcFtsIndexer();

            // The item for document 2 carries an empty path, yet its index entry is still expected
            // to go.
            Call(indexer, "RemoveDeletedFilesDirectly", new List<EfcFtsQueueItem> { new EfcFtsQueueItem(2, "") });

            Assert.Equal("alpha", Words(1));
            Assert.Null(Entry(2));
            Assert.False(File.Exists(aldenoFtsFileListToRemove.Instance.FtsRemovedDocsFilePath));
        }

        [Theory]
        [InlineData("1", 3L)]
        [InlineData("0", 0L)]
        public void ReindexFlag_QueuesEveryLiveDocOfEveryCabinet_OnlyWhenIndexingIsEnabled(string enabled, long queued)
        {
            Setting("FullTextIndexingEnabled", enabled);
            // Every document here uses priority 0 or is inserted directly, so the queue starts
            // empty and each counted row comes from the reindex.
            var a = AddDoc(1, "a.txt", "alpha", priority: 0);
            AddDoc(2, "Folder", null, priority: 0, type: 1);
            AddDoc(3, "gone.txt", "x", priority: 0);
            Sql("UPDATE Docs SET IsDeleted = 1 WHERE DocID = 3");
            Sql("INSERT INTO Cabinets VALUES (2, 'Legal')");
            Sql("INSERT INTO Docs (DocID, CabinetID, DisplayName, DocPath) VALUES (4, 2, 'c.txt', 'c.txt')");

            Call(new EfcFtsIndexer(), "ReindexAllCabinets");

            // When enabled, three rows are expected: documents 1, 2 and 4 from both cabinets,
            // leaving out deleted document 3. When disabled, none are expected.
            Assert.Equal(queued, Scalar("SELECT COUNT(*) FROM FtsQueue"));
            if (queued > 0)
            {
                Assert.Equal(a, Scalar("SELECT FilePath FROM FtsQueue WHERE DocID = 1"));
                Assert.Equal("", Scalar("SELECT FilePath FROM FtsQueue WHERE DocID = 2"));
                // A document in another cabinet gets Root/cabinets/<cabinet id>/DocPath, and the
                // folder gets an empty FilePath.
                Assert.Equal(Path.Combine(Root, "cabinets", "2", "c.txt"), Scalar("SELECT FilePath FROM FtsQueue WHERE DocID = 4"));
            }
        }

        [Theory]
        [InlineData(2, 1, true)]
        [InlineData(1, -1, false)]
        [InlineData(-1, 1, true)]
        [InlineData(1, 2, false)]
        [InlineData(0, 0, true)]
        public void ScheduleWindow_RunsFromStartHourToEndHour_AcrossMidnight(int startOffset, int endOffset, bool running)
        {
            var hour = DateTime.Now.Hour;
            Setting("FullTextAlwaysOn", "0");
            // Adding 24 before % 24 keeps negative offsets in range; for example, at hour 0 an
            // offset of -1 gives 23.
            Setting("FullTextStartHour", ((hour + startOffset + 24) % 24).ToString());
            Setting("FullTextEndHour", ((hour + endOffset + 24) % 24).ToString());

            // At hour 10, (2,1) sets start 12 and end 11, a window wrapping midnight that holds
            // 10, while (1,2) sets 11 to 12 and excludes it. Equal start and end, as in (0,0), is
            // expected to count as running.
            Assert.Equal(running, (bool)Call(new EfcFtsManager(), "ShouldBeRunning"));
        }
    }
}
