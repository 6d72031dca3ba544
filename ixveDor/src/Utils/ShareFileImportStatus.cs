/*
 * Tracks import progress for each document id in one process-wide dictionary, with every access
 * guarded by a single lock. A caller registers an id with SetStarted, sets its size with
 * UpdateTotalBytes, reports byte counts through UpdateStatus, and drops it with SetFinished.
 * GetStatus turns the stored counts into a percentage. A folder entry keeps one child status per
 * document id and sums the children's transferred bytes, while a file entry copies the incoming
 * counts.
 */
using System.Collections.Generic;
using System.Linq;

namespace ixveDor.Utils
{
    public class FileImportStatus
    {
        public string DocId { get; set; }
        public long TotalTransferredBytes { get; set; }
        public long TotalBytes { get; set; }
        public int Percentage
        {
            get
            {
                // Until a size is known, reporting 0 avoids dividing by zero.
                if (TotalBytes == 0)
                {
                    return 0;
                }
                else
                {
                    // Multiplying before dividing keeps precision, for example 250 of 1000 bytes
                    // gives 25000/1000 = 25.
                    return (int) (TotalTransferredBytes*100/TotalBytes);
                }
                
            }
        }

        public virtual void Update(FileImportStatus status)
        {
            TotalBytes = status.TotalBytes;
            TotalTransferredBytes = status.TotalTransferredBytes;
        }
    }

    public class FolderImportStatus : FileImportStatus
    {
        public List<FileImportStatus> fileStatuses { get; set; } = new List<FileImportStatus>();

        public override void Update(FileImportStatus status)
        {
            // For a known child only the transferred bytes change, so its TotalBytes stays as
            // first added; the folder's own TotalBytes is set only through UpdateTotalBytes.
            var file = fileStatuses.FirstOrDefault( s => s.DocId == status.DocId);
            if (file == null)
            {
                fileStatuses.Add(status);
            }
            else
            {
                file.TotalTransferredBytes = status.TotalTransferredBytes;
            }

            TotalTransferredBytes = fileStatuses.Sum(s => s.TotalTransferredBytes);
        }
    }

    public static class ShareFileImportStatus
    {
        static Dictionary<string, FileImportStatus> fileStatus { get; set; } =
            new Dictionary<string, FileImportStatus>();

        static object _statusLock = new object();

        public static void SetFinished(string fileId)
        {
            lock (_statusLock)
            {
                fileStatus.Remove(fileId);
            }
        }

        public static void SetStarted(string docId, bool isFolder)
        {
            lock (_statusLock)
            {
                if (!fileStatus.ContainsKey(docId))
                {
                    // A repeated start for an id keeps the existing entry and its progress.
                    fileStatus[docId] = CreateImportStatus(isFolder, docId);
                }
            }
        }

        public static int GetStatus(string fileId)
        {
            lock (_statusLock)
            {
                // Ids that are not tracked, including those removed by SetFinished, read as 100
                // percent.
                return fileStatus.ContainsKey(fileId) ? fileStatus[fileId].Percentage : 100;
            }
        }

        private static FileImportStatus CreateImportStatus(bool isFolder, string docId)
        {
            if(!isFolder)
            {
                return new FileImportStatus()
                {
                    DocId = docId
                };
            }
            else
            {
                return new FolderImportStatus()
                {
                    DocId = docId
                };
            }
            
        }


        public static void UpdateTotalBytes(string docId, long totalBytes)
        {
            lock (_statusLock)
            {
                // The indexer throws KeyNotFoundException unless SetStarted registered this id
                // first.
                fileStatus[docId].TotalBytes = totalBytes;
            }
        }

        public static void UpdateStatus(string docId, FileImportStatus status)
        {
            lock (_statusLock)
            {
                fileStatus[docId].Update(status);
            }
        }
    }
}
