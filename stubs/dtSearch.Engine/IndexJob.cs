// Stand-in for the commercial full-text engine, written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace dtSearch.Engine
{
    /// <summary>
    /// One job on the index at IndexPath. Execute creates it (ActionCreate), adds the documents of
    /// DataSourceToIndex (ActionAdd), removes the listed (ActionRemoveListed) or vanished
    /// (ActionRemoveDeleted) files and rewrites it in order (ActionCompress).
    /// </summary>
    public class IndexJob : IDisposable
    {
        private static readonly object indexLock = new object();
        private Thread thread;

        public bool ActionCreate { get; set; }
        public bool ActionAdd { get; set; }
        public bool ActionCompress { get; set; }
        public bool ActionRemoveDeleted { get; set; }
        public bool ActionRemoveListed { get; set; }
        public string IndexPath { get; set; }
        public string ToRemoveListName { get; set; }
        public int AutoCommitIntervalMB { get; set; }
        public DataSource DataSourceToIndex { get; set; }

        public void Execute()
        {
            lock (indexLock)
            {
                var index = ActionCreate ? new IndexFile(IndexPath) : IndexFile.Open(IndexPath);
                if (ActionAdd && DataSourceToIndex != null)
                {
                    AddDocs(index);
                }
                if (ActionRemoveListed)
                {
                    foreach (var name in File.ReadAllLines(ToRemoveListName))
                    {
                        index.Entries.Remove(name);
                    }
                }
                if (ActionRemoveDeleted)
                {
                    foreach (var name in index.Entries.Keys.Where(n => !File.Exists(n)).ToList())
                    {
                        index.Entries.Remove(name);
                    }
                }
                index.Save(ActionCompress);
            }
        }

        public void ExecuteInThread()
        {
            thread = new Thread(Execute);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The progress argument is ignored and never filled in. In dtSearch, IsThreadDone reports
        /// the job's progress through this object.
        /// </summary>
        public bool IsThreadDone(int waitMilliseconds, IndexProgressInfo progress)
        {
            return thread == null || thread.Join(waitMilliseconds);
        }

        /// <summary>
        /// Dispose does nothing here. dtSearch's IndexJob releases the engine resources it holds
        /// when disposed.
        /// </summary>
        public void Dispose()
        {
        }

        private void AddDocs(IndexFile index)
        {
            var source = DataSourceToIndex;
            var options = Options.Saved;
            long sinceCommit = 0;
            if (!source.Rewind())
            {
                return;
            }
            while (source.GetNextDoc())
            {
                source.WasDocError = false;
                source.DocError = string.Empty;
                var text = source.DocText ?? string.Empty;
                var entry = new List<string>();
                if (source.DocIsFile)
                {
                    try
                    {
                        text = ReadText(source.DocName, options) + " " + text;
                    }
                    catch (Exception ex)
                    {
                        source.WasDocError = true;
                        source.DocError = string.Format("Cannot read {0}: {1}", source.DocName, ex.Message);
                        continue;
                    }
                    if ((options.FieldFlags & FieldFlags.dtsoFfSkipFilenameField) == 0)
                    {
                        entry.Add("*Filename\t " + Path.GetFileName(source.DocName));
                    }
                    if ((options.FieldFlags & FieldFlags.dtsoFfSkipDocumentProperties) == 0)
                    {
                        entry.Add("*FileSize\t " + new FileInfo(source.DocName).Length);
                    }
                }
                if (!string.IsNullOrEmpty(source.DocDisplayName))
                {
                    entry.Add("name\t" + source.DocDisplayName);
                }
                entry.Add("created\t" + source.DocCreatedDate.ToString("s"));
                entry.Add("modified\t" + source.DocModifiedDate.ToString("s"));
                if (options.TitleSize > 0)
                {
                    var title = Regex.Replace(text.Trim(), @"\s+", " ");
                    entry.Add("title\t" + title.Substring(0, Math.Min(options.TitleSize, title.Length)));
                }
                // DocFields holds "*Name\t value" pairs, all separated by tabs.
                var fields = (source.DocFields ?? string.Empty).Split('\t');
                for (int i = 0; i + 1 < fields.Length; i += 2)
                {
                    entry.Add(fields[i] + "\t" + fields[i + 1]);
                }
                entry.Add("words\t" + string.Join(" ", Words(text, options)));
                index.Entries[source.DocName] = entry;

                sinceCommit += text.Length;
                if (AutoCommitIntervalMB > 0 && sinceCommit >= AutoCommitIntervalMB * 1048576L)
                {
                    index.Save(false);
                    sinceCommit = 0;
                }
            }
        }

        /// <summary>
        /// Text is read as strict UTF-8; a file holding NUL bytes is binary and, when binary files
        /// are filtered, only its printable runs are kept.
        /// </summary>
        private static string ReadText(string path, Options options)
        {
            var bytes = File.ReadAllBytes(path);
            if (Array.IndexOf(bytes, (byte)0) < 0)
            {
                return new UTF8Encoding(false, true).GetString(bytes);
            }
            if (options.BinaryFiles != BinaryFilesSettings.dtsoFilterBinary)
            {
                throw new InvalidDataException("binary file");
            }
            return Regex.Replace(Encoding.ASCII.GetString(bytes), @"[^\x20-\x7E]+", " ");
        }

        private static IEnumerable<string> Words(string text, Options options)
        {
            var pattern = options.Hyphens == HyphenSettings.dtsoHyphenAsSpace ? @"\w+" : @"\w+(?:-\w+)*";
            if ((options.TextFlags & TextFlags.dtsoTfRecognizeDates) != 0)
            {
                pattern = @"\d{4}-\d\d-\d\d|\d{1,2}/\d{1,2}/\d{2,4}|" + pattern;
            }
            return Regex.Matches(text, pattern).Cast<Match>().Select(m => m.Value.ToLowerInvariant()).Distinct();
        }
    }

    public class IndexProgressInfo
    {
    }

    public class WordListBuilder : IDisposable
    {
        /// <summary>
        /// This only checks that index.txt exists and starts with the header line. dtSearch's
        /// OpenIndex opens the index so its word list can be read.
        /// </summary>
        public bool OpenIndex(string indexPath)
        {
            return IndexFile.IsIndex(indexPath);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The index is one text file, IndexPath/index.txt: a header line, then one block per document:
    /// "doc\t&lt;DocName&gt;", its dates, its "*Name\t value" fields and "words\t" with its words,
    /// ending with a blank line.
    /// </summary>
    internal class IndexFile
    {
        private const string Header = "index\tv1";
        private readonly string path;
        public readonly Dictionary<string, List<string>> Entries = new Dictionary<string, List<string>>();

        public IndexFile(string indexPath)
        {
            Directory.CreateDirectory(indexPath);
            path = Path.Combine(indexPath, "index.txt");
        }

        public static bool IsIndex(string indexPath)
        {
            var file = Path.Combine(indexPath, "index.txt");
            return File.Exists(file) && File.ReadLines(file).FirstOrDefault() == Header;
        }

        public static IndexFile Open(string indexPath)
        {
            var index = new IndexFile(indexPath);
            List<string> entry = null;
            foreach (var line in File.ReadLines(index.path).Skip(1))
            {
                if (line.StartsWith("doc\t"))
                {
                    entry = new List<string>();
                    index.Entries[line.Substring(4)] = entry;
                }
                else if (line.Length > 0)
                {
                    entry.Add(line);
                }
            }
            return index;
        }

        /// <summary>
        /// Writes every entry; compressing also sorts them by DocName.
        /// </summary>
        public void Save(bool compress)
        {
            var names = compress ? Entries.Keys.OrderBy(n => n, StringComparer.Ordinal) : Entries.Keys.AsEnumerable();
            var lines = new List<string> { Header };
            foreach (var name in names.ToList())
            {
                lines.Add("doc\t" + name);
                lines.AddRange(Entries[name]);
                lines.Add(string.Empty);
            }
            // Written aside, then swapped in, so a reader never sees half an index.
            File.WriteAllLines(path + ".new", lines);
            if (File.Exists(path))
            {
                File.Replace(path + ".new", path, null);
            }
            else
            {
                File.Move(path + ".new", path);
            }
        }
    }
}
