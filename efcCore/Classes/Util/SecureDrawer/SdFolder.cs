using System;
using System.Collections.Generic;

namespace efcCore.Classes.Util.SecureDrawer
{
    /// <summary>
    /// A workspace, cabinet, drawer or folder, with its parent and its files.
    /// </summary>
    public class SdFolder
    {
        public int id;
        public string name;
        public bool isDrawer;
        public int? parentid;
        public SdFolder parent;
        public List<SdFile> sdFiles;
    }
}
