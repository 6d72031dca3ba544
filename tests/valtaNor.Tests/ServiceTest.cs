using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using efcCore.Commands;
using efcCore.Ext;
using efcServerDataAccess;
using valtaNor;
using Xunit;

namespace valtaNor.Tests
{
    /// <summary>
    /// Each test gets its own data root (EFC_DATA_DIR, also the current directory, where the crash
    /// log is written) with a fresh database holding cabinet 1, "Finance".
    /// </summary>
    public abstract class ServiceTest : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "valtaNorTest-" + Guid.NewGuid().ToString("N"));
        private readonly string previousRoot = Environment.GetEnvironmentVariable("EFC_DATA_DIR");
        private readonly string previousDirectory = Environment.CurrentDirectory;

        protected ServiceTest()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("EFC_DATA_DIR", Root);
            Environment.CurrentDirectory = Root;
            EfcServerDataMaster.InitializeDAOInstances();
            Sql("INSERT INTO Cabinets (CabinetID, Name) VALUES (1, 'Finance')");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            Environment.SetEnvironmentVariable("EFC_DATA_DIR", previousRoot);
            Directory.Delete(Root, true);
        }

        protected static void Sql(string sql, params object[] args)
        {
            EfcDatabase.Execute(sql, args);
        }

        protected static object Scalar(string sql, params object[] args)
        {
            return EfcDatabase.Scalar(sql, args);
        }

        protected static void Setting(string name, string value)
        {
            Sql("UPDATE ServerSettings SET Value = @p1 WHERE Name = @p0", name, value);
        }

        /// <summary>
        /// A document of cabinet 1; with content, its file is stored under the cabinet's folder.
        /// Queued unless priority is 0.
        /// </summary>
        protected static string AddDoc(long id, string name, string content, int priority = 1, long parent = 0, int type = 2, bool ocr = false)
        {
            var path = content == null ? string.Empty : Path.Combine(FileManager.GetFileDataPath(1), name);
            if (content != null)
            {
                File.WriteAllText(path, content);
            }
            Sql("INSERT INTO Docs (DocID, CabinetID, ParentID, DocType, DisplayName, DocPath, HasOcrText) VALUES (@p0, 1, @p1, @p2, @p3, @p4, @p5)",
                id, parent, type, name, content == null ? null : name, ocr ? 1 : 0);
            if (priority > 0)
            {
                Sql("INSERT INTO FtsQueue (DocID, FilePath, Priority) VALUES (@p0, @p1, @p2)", id, path, priority);
            }
            return path;
        }

        protected static long Fresh()
        {
            return (long)Scalar("SELECT COUNT(*) FROM FtsQueue WHERE ErrorCount = 0");
        }

        /// <summary>
        /// The queue row of a document as "Priority|ErrorCount|ErrorMessage", null when gone.
        /// </summary>
        protected static string QueueRow(long docId)
        {
            return (string)Scalar("SELECT Priority || '|' || ErrorCount || '|' || ifnull(ErrorMessage, '') FROM FtsQueue WHERE DocID = @p0", docId);
        }

        /// <summary>
        /// Runs the indexer until done holds (by default: no queued item is left unprocessed).
        /// </summary>
        protected static void RunIndexer(Func<bool> done = null)
        {
            var indexer = new EfcFtsIndexer();
            indexer.Start();
            try
            {
                WaitFor(done ?? (() => Fresh() == 0));
            }
            finally
            {
                Stop(indexer, "workerThread");
            }
        }

        /// <summary>
        /// Stops the indexer, watcher or manager and waits for its thread to end.
        /// </summary>
        protected static void Stop(object target, string threadField)
        {
            var thread = (Thread)Field(target, threadField).GetValue(target);
            target.GetType().GetMethod("Stop").Invoke(target, null);
            if (thread != null)
            {
                thread.Join(10000);
            }
        }

        protected static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        protected static string IndexFile
        {
            get { return Path.Combine(DirectoryExt.GetFtsIndexLocation(), "index.txt"); }
        }

        /// <summary>
        /// The document's block in the index, without its "doc" line; null when it has none.
        /// </summary>
        protected static string Entry(long docId)
        {
            if (!File.Exists(IndexFile))
            {
                return null;
            }
            var lines = File.ReadAllLines(IndexFile);
            var start = Array.IndexOf(lines, "doc\t" + efcFtsItemHelper.GetFtsItemFilePath(docId));
            return start < 0 ? null : string.Join("\n", lines.Skip(start + 1).TakeWhile(l => l.Length > 0));
        }

        protected static string Words(long docId)
        {
            return Entry(docId).Split('\n').Single(l => l.StartsWith("words\t")).Substring(6);
        }

        protected static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        protected static FieldInfo Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }
    }
}
