using System;
using System.Collections.Generic;

namespace efcCore.Classes.Util.SecureDrawer
{
    /// <summary>
    /// A file about to be uploaded into a folder.
    /// </summary>
    public class SdFileUpload
    {
        public int folderID;
        public string name;
        public string note;
        public long size;
        public DateTime? expiration;
        public string passsword;
    }
}
