using System;
using System.Collections.Generic;

namespace efcCore.Classes.Util.SecureDrawer
{
    /// <summary>
    /// The login details of an administrator.
    /// </summary>
    public class SdAdminInfo
    {
        public int loginID;
        public string login;
        public string fullName;
        public string password;
        public bool permissionAllDrawers;
        public bool permissionAllGuestUsers;
    }
}
