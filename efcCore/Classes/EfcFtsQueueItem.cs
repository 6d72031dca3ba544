namespace efcCore.Classes
{
    public enum EfcQueuePriority
    {
        Normal = 1
    }

    /// <summary>
    /// A document waiting for the full-text index (a row of table FtsQueue).
    /// </summary>
    public class EfcFtsQueueItem
    {
        public EfcFtsQueueItem(long docId, string filePath)
        {
            DocID = docId;
            FilePath = filePath;
            Priority = EfcQueuePriority.Normal;
        }

        public long DocID { get; set; }
        /// <summary>
        /// The stored file's full path; empty when the document has no file.
        /// </summary>
        public string FilePath { get; set; }
        public EfcQueuePriority Priority { get; set; }
        public int ErrorCount { get; set; }
        public string ErrorMessage { get; set; }
    }
}
