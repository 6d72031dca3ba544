using System;
using System.Collections.Generic;

namespace efcCore.Classes.Util.SecureDrawer
{
    /// <summary>
    /// A guest user with the folders they may use.
    /// </summary>
    public class SdGuestUser
    {
        public int loginID;
        public SdGuestUserInfo sdGuestUserInfo;
        public List<SdFolderPermission> sdFolderPermissions;
    }
}
