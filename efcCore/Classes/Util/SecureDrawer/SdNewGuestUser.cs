using System;
using System.Collections.Generic;

namespace efcCore.Classes.Util.SecureDrawer
{
    /// <summary>
    /// A guest user to create, optionally with a drawer of their own.
    /// </summary>
    public class SdNewGuestUser
    {
        public string login;
        public string fullName;
        public bool addDrawer;
        public bool write;
        public bool delete;
    }
}
