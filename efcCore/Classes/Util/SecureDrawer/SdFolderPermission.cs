using System;
using System.Collections.Generic;

namespace efcCore.Classes.Util.SecureDrawer
{
    /// <summary>
    /// What one login may do in one folder.
    /// </summary>
    public class SdFolderPermission
    {
        public int id;
        public int loginID;
        public int folderID;
        public string folder;
        public string fullName;
        public string companyName;
        public bool member;
        public bool write;
        public bool delete;
        public bool notify;
        public bool editPermission;
    }
}
