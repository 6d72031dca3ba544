using System;
using System.Collections.Generic;

namespace efcCore.Classes.Util.SecureDrawer
{
    /// <summary>
    /// A login to a legacy or Utopia account, as the SecureDrawer API carries it.
    /// </summary>
    public class SdAccountLogin
    {
        public int accountID;
        public string login;
        public string password;
        public int loginID;
        public string utopiaMfaToken;
        public bool isAdmin;
        public string mappingIdentifier;
        public string organization;
    }
}
