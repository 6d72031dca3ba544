/*
 * Builds a bindable folder view model from a ShareFile API folder by copying its identity,
 * metadata and size and wrapping each child item; replacing Children raises PropertyChanged so
 * bound views refresh.
 */
using ShareFile.Api.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace ixveDor.Classes
{
    public class ShareFileFolderModel : ShareFileItemModel, INotifyPropertyChanged
    {
        private List<ShareFileItemModel> _children = new List<ShareFileItemModel>();
        public ShareFileFolderModel(Folder shareFileFolder)
        {
            Id = shareFileFolder.Id;
            FileName = shareFileFolder.FileName;
            Path = shareFileFolder.Path;
            IsFolder = true;
            CreationDate = shareFileFolder.CreationDate;
            // The source folder's Children must be non-null, and each child becomes a plain item
            // model rather than a nested folder model.
            Children = shareFileFolder.Children.Select(x => new ShareFileItemModel(x)).ToList();
            SizeInBytes = shareFileFolder.FileSizeBytes;
        }

        public List<ShareFileItemModel> Children
        {
            get { return _children; }
            // Only reassigning the list notifies; adding to or removing from the existing list
            // raises no event.
            set
            {
                _children = value;
                NotifyPropertyChanged("Children");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
