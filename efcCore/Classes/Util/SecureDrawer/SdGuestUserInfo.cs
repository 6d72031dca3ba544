using System;
using System.Collections.Generic;

namespace efcCore.Classes.Util.SecureDrawer
{
    /// <summary>
    /// The login details of a guest user.
    /// </summary>
    public class SdGuestUserInfo
    {
        public string login;
        public string fullName;
        public string password;
        public string companyName;
        public string phoneNumber;
    }
}
