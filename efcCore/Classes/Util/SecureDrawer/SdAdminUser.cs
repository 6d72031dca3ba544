using System;
using System.Collections.Generic;

namespace efcCore.Classes.Util.SecureDrawer
{
    /// <summary>
    /// An administrator with the folders they may use.
    /// </summary>
    public class SdAdminUser
    {
        public SdAdminInfo sdAdminInfo;
        public List<SdFolderPermission> sdFolderPermissions;
    }
}
