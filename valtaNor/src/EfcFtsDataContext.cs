/*
 * Feeds queued documents to a dtSearch index job as its DataSource. The job calls Rewind, then
 * GetNextDoc repeatedly, and each call advances currentItemIdx to prepare one item. LoadDocInfo
 * writes a temporary .fts file holding either the decrypted content or a placeholder text, points
 * DocName at it, and fills DocFields and DocText from the document record. Errors are stored on
 * the queue items through SetCurrentDocError, and the indexer reads them after the job. When
 * dtSearch flags a document, the same item is offered once more with a placeholder file, so its
 * fields still reach the index.
 */
using dtSearch.Engine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using efcCore.Data;
using efcCore.Classes;
using efcCore.Util;
using efcServerDataAccess;
using efcCore.Ext;
using draleRio.Utils;

namespace valtaNor
{
    public class EfcFtsDataContext : DataSource
    {
        /// <summary>
        /// Never null after construction. The items are changed in place with their error state,
        /// which the caller reads after indexing.
        /// </summary>
        private List<EfcFtsQueueItem> _items;
        /// <summary>
        /// True while the current item is being re-offered after a dtSearch error. LoadDocInfo then
        /// writes a placeholder, and GetNextDoc uses the flag to allow only one retry per item.
        /// </summary>
        private bool IndexWithDummyFile;
        /// <summary>
        /// Holds extensions as Path.GetExtension returns them, leading dot included. Must be set
        /// before indexing, because LoadDocInfo reads it for every item that has a stored file.
        /// </summary>
        public HashSet<string> FileExtensionWhiteList { get; set; }

        public EfcFtsDataContext(List<EfcFtsQueueItem> items)
        {
            _items = items;
            if (_items == null)
            {
                _items = new List<EfcFtsQueueItem>();
            }
            
            DocName = string.Empty;
            DocDisplayName = string.Empty;
            DocModifiedDate = DateTime.Now;
            DocCreatedDate = DateTime.Now;
            DocText = string.Empty;
            DocFields = string.Empty;
            DocIsFile = false;
        }

        /// <summary>
        /// GetNextDoc increments this before reading, so the first call after Rewind yields index
        /// 0.
        /// </summary>
        private int currentItemIdx = -1;
        private EfcFtsQueueItem GetCurrentItem()
        {
            if (currentItemIdx >= 0 && currentItemIdx < _items.Count)
            {
                return _items[currentItemIdx];
            }
            // A null result tells GetNextDoc that the list is exhausted.
            return null;
        }

        private bool LoadDocInfo(EfcFtsQueueItem item)
        {
            var filePath = efcFtsItemHelper.GetFtsItemFilePath(item.DocID);

            try
            {
                // A leftover file from an earlier pass is removed first. If it cannot be deleted,
                // the item fails, nothing is written, and GetNextDoc moves on.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                var error = string.Format(efcCore.Ext.ResourceUtility.RetrieveResource("CouldNotDeleteOrOverwrite"), filePath);

                this.SetCurrentDocError(error);
                DebugLogger.WriteExceptionWithComments(ex, error);

                return false;
            }
            
            var doc = DocDAO.Instance.GetDoc(item.DocID);
            // There are three outcomes. Real content is decrypted when the item has a stored file,
            // dummy mode is off, and the document qualifies. A placeholder text is written when
            // there is no stored file or the document doesn't qualify. A different placeholder is
            // written on an error retry.
            if (!string.IsNullOrEmpty(item.FilePath) && !this.IndexWithDummyFile)
            {
                if (doc != null && (this.FileExtensionWhiteList.Contains(Path.GetExtension(doc.DisplayName)) || doc.HasOcrText))
                {
                    try
                    {
                        efcDocument.DecryptForExport(item.FilePath, filePath, false);
                    }
                    catch (Exception ex)
                    {
                        var error = string.Format(efcCore.Ext.ResourceUtility.RetrieveResource("CouldNotReadFile"), item.FilePath);

                        this.SetCurrentDocError(error + string.Format(" - {0}", ex.Message));
                        DebugLogger.WriteExceptionWithComments(ex, error);

                        return false;
                    }
                }
                else
                {
                    File.WriteAllText(filePath, "NoDataFolderOrDrawer");
                }
            }
            else if (!this.IndexWithDummyFile)
            {
                File.WriteAllText(filePath, "NoDataFolderOrDrawer");
            }
            else
            {
                File.WriteAllText(filePath, "NoDataIndexWithDummyFile");
            }

            // The job reads the file named by DocName, which is the temporary path, so the index
            // entry carries that name.
            this.DocIsFile = true;
            this.DocName = filePath;

            try
            {
                // A field failure, including a missing document record, also fails the item even
                // though the temporary file exists. ClearLastTempFile removes that file on the
                // next call.
                AddFields(item);
            }
            catch (Exception ex)
            {
                var error = string.Format(efcCore.Ext.ResourceUtility.RetrieveResource("ErrorAddingDocFields"), item.DocID);

                this.SetCurrentDocError(error + string.Format(" - {0}", ex.Message));
                DebugLogger.WriteExceptionWithComments(ex, error);

                return false;
            }

            return true;
        }

        private void AddFields(EfcFtsQueueItem item)
        {
            var doc = DocDAO.Instance.GetDoc(item.DocID);
            doc.Profile = DocDAO.Instance.GetDocProfileData(doc.DocID);

            if (doc != null)
            {
                this.DocCreatedDate = doc.DateCreated;
                this.DocModifiedDate = doc.DateModified;
              
                // DocFields is a single tab-separated string of alternating names and values, for
                // example "*CabinetID\t 5\t*DisplayName\t a.pdf...". The dates are stored as
                // DateTime.Ticks, so they compare numerically.
                this.DocFields = string.Format("*CabinetID\t {0}\t*DisplayName\t {1}\t*ParentID\t {2}\t*DocType\t {3}\t*DateCreated\t {4}\t*DateModified\t {5}\t*CreatedByUserID\t {6}\t*ModifiedByUserID\t {7}\t*ProfileID\t {8}", doc.CabinetID.ToString(), doc.DisplayName, doc.ParentID, (int)doc.DocType, doc.DateCreated.Ticks, doc.DateModified.Ticks, doc.CreatedByUserID, doc.ModifiedByUserID, doc.ProfileID);
                if (doc is EfcFile)
                {
                    this.DocFields += string.Format("\t*LogicalPath\t {0}", GetFileLogicalPath(doc));
                }

                if (doc.Profile != null && doc.Profile.Attributes != null)
                {
                    foreach (var attr in doc.Profile.Attributes)
                    {
                        // Attributes with an empty value are skipped. Each remaining attribute
                        // becomes a field named by its AttributeID.
                        if (!string.IsNullOrEmpty(attr.Value))
                        {
                            this.DocFields += string.Format("\t*{0}\t {1}", attr.AttributeID, attr.Value);
                        }
                    }
                }

                // DocText is reset for every item so that OCR text from the previous document
                // cannot carry over.
                this.DocText = string.Empty;
                if (doc.HasOcrText)
                {
                    var meta = efcDocument.GetEfcMeta(item.FilePath);
                    this.DocText = meta.OcrText;
                }
            }
            else
            {
                throw new Exception(efcCore.Ext.ResourceUtility.RetrieveResource("CouldNotLoadDoc"));
            }
        }

        private string GetFileLogicalPath(EfcDoc doc)
        {
            string logicalPath = DocManager.GetLogicalPath(doc.DocID, false, false);
            // Separators become spaces, so the path parts index as plain words. For example, on
            // Windows, logical path "A\B" with display name "c.txt" gives "A B c.txt", and Trim
            // drops a space left by a leading separator.
            return Path.Combine(logicalPath, doc.DisplayName).Replace(Path.DirectorySeparatorChar, ' ').Trim();
        }

        private void SetCurrentDocError(string errorText)
        {
            // Only the item at the current index is touched. A non-empty text increments
            // ErrorCount and replaces ErrorMessage. An empty text resets both, which marks the
            // item as done for the queue cleanup.
            if (currentItemIdx >= 0 && currentItemIdx < _items.Count)
            {
                var currentItem = _items[currentItemIdx];
                if (!string.IsNullOrEmpty(errorText))
                {
                    currentItem.ErrorCount = currentItem.ErrorCount + 1;
                    currentItem.ErrorMessage = errorText;
                }
                else
                {
                    currentItem.ErrorCount = 0;
                    currentItem.ErrorMessage = string.Empty;
                }
            }
        }

        private void ClearLastTempFile()
        {
            // DocName still names the previous item's temporary file at this point. A failed
            // delete is only logged.
            if (!string.IsNullOrEmpty(this.DocName))
            {
                try
                {
                    if (File.Exists(this.DocName))
                    {
                        File.Delete(this.DocName);
                    }
                }
                catch (Exception exc)
                {
                    DebugLogger.WriteExceptionWithComments(exc, string.Format("Could not delete '{0}'", this.DocName));
                }
            }
        }

        // the next doc is asked from here; indexing goes on while this returns true.
        // the file to be indexed is given by setting the DocName
        public override bool GetNextDoc()
        {
            // WasDocError and DocError come from the DataSource base and describe the document
            // just offered. The error is stored, dummy mode is switched on, and the same item is
            // reloaded with a placeholder. Returning true lets the job read it, and LoadDocInfo's
            // result is not checked.
            if (this.WasDocError && !this.IndexWithDummyFile)
            {
                efcFtcCrashHandler.Instance.ClearPreviousCrash();
                this.SetCurrentDocError(this.DocError);
                this.IndexWithDummyFile = true;

                ClearLastTempFile();

                var item = GetCurrentItem();
                efcFtcCrashHandler.Instance.AddItemToCrashLog(item);
                LoadDocInfo(item);

                return true;
            }

            // if the model enters here it means that the previous file was fully processed (or the error was handled by here)
            // so we need to reset the error statuses so the indexing continues
            if (!this.IndexWithDummyFile)
            {
                // After a normal offer, a late error is recorded, or else the item's error state
                // is cleared. After a dummy retry this step is skipped, so the error stored before
                // the retry is kept.
                this.SetCurrentDocError(this.WasDocError ? this.DocError : string.Empty);
            }
            this.IndexWithDummyFile = false;


            bool docLoaded;
            // The loop skips items that fail to load, whose errors are already stored, until one
            // loads. A null item leaves docLoaded true, ends the loop and returns false, which
            // tells the job that no documents remain.
            do
            {
                efcFtcCrashHandler.Instance.ClearPreviousCrash();

                ClearLastTempFile();

                currentItemIdx++;

                var item = GetCurrentItem();
                docLoaded = true;

                if (item != null)
                {
                    // The item enters the crash log before it is loaded, and the log is cleared
                    // before the next item.
                    efcFtcCrashHandler.Instance.AddItemToCrashLog(item);
                    docLoaded = LoadDocInfo(item);
                    if (docLoaded)
                    {
                        return true;
                    }
                }
            } while (!docLoaded);

            
            return false;
        }

        // before the indexing starts the Model is asked if there is any information before GetNextDoc is called...
        // if Rewind returns true then the process continues, otherwise the indexing will be canceled
        public override bool Rewind()
        {
            // Returns false for an empty list, and the indexer then skips the job.
            currentItemIdx = -1;
            return _items != null && _items.Count > 0;
        }
    }
}
