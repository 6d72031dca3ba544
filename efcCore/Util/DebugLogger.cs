/*
 * Sends log lines through one static lock, so that callers on different threads append whole lines
 * one at a time.
 */
using System;
using System.IO;
using efcCore.Ext;

namespace efcCore.Util
{
    /// <summary>
    /// Appends one timestamped line per message to debug.log in the data root (DirectoryExt).
    /// </summary>
    public static class DebugLogger
    {
        /// <summary>
        /// The lock covers only this process; it does not hold back another process writing the
        /// same file.
        /// </summary>
        private static readonly object fileLock = new object();

        public static string LogFilePath
        {
            get { return Path.Combine(DirectoryExt.GetDataRoot(), "debug.log"); }
        }

        public static void WriteLine(string source, string message)
        {
            lock (fileLock)
            {
                File.AppendAllText(LogFilePath, string.Format("{0:u} [{1}] {2}{3}", DateTime.Now, source, message, Environment.NewLine));
            }
        }

        public static void WriteExceptionWithComments(Exception exception, string comments)
        {
            // The comments text fills the source brackets, and ToString supplies the exception's
            // type, message and stack trace.
            WriteLine(comments, exception.ToString());
        }
    }
}
