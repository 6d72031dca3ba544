/*
 * Builds a file node for an SD upload and uploads it through the Utopia controllers. CreateFile
 * creates the node, registers an upload request of the given size and fetches the node again;
 * SendFile later reads that node's FileInfo.UploadIdentifier. SetPassword stores a password under
 * the node's mapping key. EncryptWithPassword reads that password back only after every chunk is
 * sent and marked complete, so SetPassword has to run before Upload for the password to be
 * applied. Upload sends the stream in 40960-byte chunks on background tasks, one at a time, and
 * reports progress under the given file ID.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using efcCore.Classes.Util.SecureDrawer;
using jalriZa.API.Utopia.Controllers;
using jalriZa.API.Utopia.DataClasses;
using jalriZa.API.Utopia.Enums;
using jalriZa.API.SecureDrawer;

namespace jalriZa.API.Utopia.Logic
{
    public static class FileLogic
    {
        /// <summary>
        /// Posts the upload's note as a comment on the node; a null, empty or whitespace-only note
        /// posts nothing.
        /// </summary>
        public static void CreateComment(SdFileUpload sdFileUpload, Node node, UtopiaTokenCredentials utCreds)
        {
            //Create comment if there is a note
            if (!string.IsNullOrWhiteSpace(sdFileUpload.note))
            {
                NodeCommentController.Create(utCreds.AccessToken, new NodeComment{ NodeID = node.Id, Text = sdFileUpload.note });
            }
        }

        public static Node CreateFile(SdFileUpload sdFileUpload, UtopiaTokenCredentials utCreds)
        {
            Node newFile = new Node
            {
                Name = sdFileUpload.name,
                ParentID = sdFileUpload.folderID,
                Size = sdFileUpload.size,
                SystemType = NodeEnum.File
            };
            newFile = NodeController.Create(utCreds.AccessToken, newFile);

            UploadRequest uploadRequest = new UploadRequest
            {
                NodeID = newFile.Id,
                Length = sdFileUpload.size
            };

            FileUploadController.Create(utCreds.AccessToken, new List<UploadRequest> { uploadRequest });

            // The node is fetched again after the upload request is registered, and the node
            // returned here is the one whose FileInfo.UploadIdentifier SendFile uses.
            newFile = NodeController.GetNode(utCreds.AccessToken, newFile.Id);

            return newFile;
        }

        public static void SetPassword(SdFileUpload sdFileUpload, Node node, UtopiaTokenCredentials utCreds)
        {
            // A blank password stores nothing under this key; EncryptWithPassword reads the same
            // key after the upload.
            if (!string.IsNullOrWhiteSpace(sdFileUpload.passsword))
            {
                string key = NodeLogic.GetMappingIdentifier(utCreds, (int)node.Id);
                RoutedPasswordManager.Add(key, sdFileUpload.passsword);
            }
        }

        public static void CreateExpiration(SdFileUpload sdFileUpload, Node node, UtopiaTokenCredentials utCreds)
        {
            if (sdFileUpload.expiration != null)
            {
                DateTime now = DateTime.Now;
                // TimeToTrigger is the expiration minus today at the expiration's own time of day,
                // so it counts whole calendar days, plus any milliseconds that this date drops. An
                // expiration 3 days from today at 14:30:00 gives date = today 14:30:00 and a span
                // of 3 days. An expiration on an earlier day gives a negative span.
                DateTime date = new DateTime(now.Year, now.Month, now.Day, sdFileUpload.expiration.Value.Hour, sdFileUpload.expiration.Value.Minute, sdFileUpload.expiration.Value.Second);
                NodeTrigger newTrigger = new NodeTrigger
                {
                    NodeId = node.Id,
                    Trigger = new TimeTrigger
                    {
                        TriggerType = TriggerTypeEnum.Time,
                        ActionType = TriggerActionEnum.Delete,
                        DateApplied = sdFileUpload.expiration.Value,
                        DateAppliedToNode = sdFileUpload.expiration.Value,
                        ProtectionLevel = ProtectionLevelEnum.None,
                        TriggerInfoes = null,
                        TimeToTrigger = sdFileUpload.expiration.Value - date,
                        CalculatedExpirationDate = sdFileUpload.expiration.Value,
                        TriggerEvents = new List<TriggerEvent>()
                    },
                    InheritanceBehavior = InheritanceEnum.None
                };

                NodeTriggerController.Post(utCreds.AccessToken, newTrigger);
            }
        }

        public static bool Upload(UtopiaTokenCredentials utCreds, System.IO.Stream input, Node node, string fileUniqueId)
        {
            int chunkSize = 40960;
            return SendFile(utCreds, input, chunkSize, node, fileUniqueId);
        }

        private static bool SendFile(UtopiaTokenCredentials utCreds, System.IO.Stream fileStream, int chunkSize, Node node, string fileUniqueId)
        {
            try
            {
                long index = 0;
                int readSize = chunkSize;
                byte[] buffer = new byte[chunkSize];
                // A single slot, so ManageThread lets only one chunk upload run at a time and
                // chunks go out in offset order.
                System.Threading.Tasks.Task[] tasks = new System.Threading.Tasks.Task[1];

                while (index < fileStream.Length)
                {
                    // For a 100000-byte stream the chunks are 40960 bytes at offset 0, 40960 at
                    // 40960 and 18080 at 81920; the progress reported is 40, then 81, then "100".
                    if (index + chunkSize > fileStream.Length)
                    {
                        readSize = (int)(fileStream.Length - index);
                        buffer = new byte[readSize];
                    }
                    else
                    {
                        // A new array for every chunk, because the task started for the previous
                        // chunk may still hold its buffer while this one is filled.
                        buffer = new byte[readSize];
                    }

                    // Read may return fewer bytes than asked, as network streams do, so it is
                    // repeated until the chunk is full or the stream ends.
                    int read = 0, got;
                    while (read < readSize && (got = fileStream.Read(buffer, read, readSize - read)) > 0) read += got;
                    ManageThread(tasks, CreateFileTask(utCreds.AccessToken, node.Id, node.FileInfo.UploadIdentifier, buffer, index));
                    index = index + readSize;
                    int current = (int)(((double)index / fileStream.Length) * 100);
                    string percentage = current.ToString();
                    if (index >= fileStream.Length)
                    {
                        SecureDrawerFileExportStatus.UpdatePercentage(fileUniqueId, "100");
                    }
                    else
                    {
                        SecureDrawerFileExportStatus.UpdatePercentage(fileUniqueId, percentage);
                    }
                }
                // Waits for the chunk still in flight before completing the upload; WaitAll
                // rethrows that chunk's failure as an AggregateException.
                foreach (System.Threading.Tasks.Task task in tasks)
                {
                    //Delay until all of the tasks are completed
                    if (task != null)
                    {
                        System.Threading.Tasks.Task.WaitAll(task);
                    }
                }

                FileUploadController.UploadChunkComplete(utCreds.AccessToken, node.Id, node.FileInfo.UploadIdentifier);
                EncryptWithPassword(utCreds, node);
                return true;
            }
            catch
            {
                // Any exception ends the upload here, including a chunk's error rethrown by Wait
                // or WaitAll, so UploadChunkComplete and the password step are skipped.
                return false;
            }
        }

        /// <summary>
        /// The lambda captures this call's chunk array and offset, so each task sends its own bytes
        /// even after SendFile has moved on to the next chunk.
        /// </summary>
        private static Action CreateFileTask(string authToken, long nodeId, string identifier, byte[] fileChunk, long position)
        {
            return (() =>
            {
                FileUploadController.UploadChunk(authToken, fileChunk, nodeId, identifier, position);
            });
        }

        /// <summary>
        /// Blocks the caller until a slot is free. With SendFile's one-slot array it waits for the
        /// previous chunk to finish before starting the next.
        /// </summary>
        private static void ManageThread(System.Threading.Tasks.Task[] tasks, Action action)
        {
            while (true)
            {
                for (int i = 0; i < tasks.Length; i++)
                {
                    // Reuses a slot whose task is finished; a faulted or canceled chunk's error is
                    // rethrown first. Otherwise it polls every 10 ms until one frees.
                    if (tasks[i] == null || (tasks[i].Status != System.Threading.Tasks.TaskStatus.Running && tasks[i].Status != System.Threading.Tasks.TaskStatus.WaitingToRun))
                    {
                        tasks[i]?.Wait();
                        tasks[i] = System.Threading.Tasks.Task.Factory.StartNew(action);
                        return;
                    }
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Applies the password that SetPassword stored under this node's mapping key; a blank key
        /// or a null password sends no request.
        /// </summary>
        private static void EncryptWithPassword(UtopiaTokenCredentials utCreds, Node node)
        {
            string key = NodeLogic.GetMappingIdentifier(utCreds, (int)node.Id);
            if (!string.IsNullOrWhiteSpace(key))
            {
                string password = RoutedPasswordManager.Retrieve(key);
                if (password != null)
                {
                    FilePasswordApplyRequest request = new FilePasswordApplyRequest
                    {
                        NodeID = node.Id,
                        NewPassword = password,
                        Operation = FilePasswordOperationEnum.ApplyPassword
                    };

                    FilePasswordController.Post(utCreds.AccessToken, request);
                }
            }
        }
    }
}
