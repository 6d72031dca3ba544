using System;
using System.Collections.Generic;

namespace efcCore.Classes.Util.SecureDrawer
{
    /// <summary>
    /// A file in a drawer or folder.
    /// </summary>
    public class SdFile
    {
        public int id;
        public string name;
        public string note;
        public long size;
        public DateTime uploaded;
        public int folderID;
        public string folderName;
    }
}
