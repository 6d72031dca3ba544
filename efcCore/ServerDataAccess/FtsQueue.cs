/*
 * Keeps the full-text queue in SQLite through EfcDatabase. GetQueueItems reads a batch,
 * SaveQueueItems writes items back and DeleteQueueItems removes them, each keyed only by DocID.
 * Saving a DocID that is already queued replaces its whole row, including priority, file path and
 * error fields.
 */
using System.Collections.Generic;
using System.Linq;
using efcCore.Classes;

namespace efcServerDataAccess
{
    /// <summary>
    /// The documents waiting for the full-text index, table FtsQueue (one row per DocID).
    /// </summary>
    public class FtsQueue
    {
        private const string SaveSql = "INSERT OR REPLACE INTO FtsQueue (DocID, FilePath, Priority, ErrorCount, ErrorMessage) VALUES (@p0, @p1, @p2, @p3, @p4)";

        public static FtsQueue Instance { get; internal set; }

        /// <summary>
        /// Up to count items, highest priority first; errored items only when includeErrored.
        /// </summary>
        public List<EfcFtsQueueItem> GetQueueItems(int count, bool includeErrored)
        {
            // @p0 is includeErrored: when it is true the WHERE passes every row, otherwise only
            // rows with ErrorCount 0. The highest Priority comes first, ties go in DocID order,
            // and at most count rows are returned.
            return EfcDatabase.Query(
                "SELECT DocID, FilePath, Priority, ErrorCount, ErrorMessage FROM FtsQueue WHERE @p0 OR ErrorCount = 0 ORDER BY Priority DESC, DocID LIMIT @p1",
                r => new EfcFtsQueueItem(r.GetInt64(0), r.GetString(1))
                {
                    Priority = (EfcQueuePriority)r.GetInt32(2),
                    ErrorCount = r.GetInt32(3),
                    ErrorMessage = r.IsDBNull(4) ? null : r.GetString(4)
                },
                includeErrored, count);
        }

        public void SaveQueueItem(EfcFtsQueueItem item)
        {
            SaveQueueItems(new List<EfcFtsQueueItem> { item });
        }

        public void SaveQueueItems(List<EfcFtsQueueItem> items)
        {
            // All items are written in one transaction, so a failure keeps none of them.
            EfcDatabase.ExecuteEach(SaveSql, items.Select(i => new object[] { i.DocID, i.FilePath ?? string.Empty, (int)i.Priority, i.ErrorCount, i.ErrorMessage }));
        }

        public void DeleteQueueItems(List<EfcFtsQueueItem> items)
        {
            // Only DocID is used; a DocID that is not in the table deletes nothing.
            EfcDatabase.ExecuteEach("DELETE FROM FtsQueue WHERE DocID = @p0", items.Select(i => new object[] { i.DocID }));
        }
    }
}
