using System;
using System.Collections.Generic;

namespace efcCore.Classes.Util.SecureDrawer
{
    /// <summary>
    /// A user group.
    /// </summary>
    public class SdUserGroupInfo
    {
        public int id;
        public string name;
    }
}
