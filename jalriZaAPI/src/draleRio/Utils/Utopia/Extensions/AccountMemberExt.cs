using System.Collections.Generic;
using System.Linq;
using efcCore.Classes.Util.SecureDrawer;
using jalriZa.API.Utopia.DataClasses;

namespace draleRio.Utils.Utopia.Extensions
{
    using jalriZa.API.Utopia.Controllers;

    /// <summary>
    /// Extensions that turn a Role into the SecureDrawer guest user; the info fields that Role does
    /// not carry are filled with empty strings rather than left null.
    /// </summary>
    public static class AccountMemberExt
    {
        /* =>
         * - translate to SecureDrawer data classes
         * - SDGuestUser requires a list of SDFolderPermissions
         *     not all SDFolderPermissions are necessary
         *     e.g. login, write, delete, and notify
         *     therefore, translate Permissions into a SDFolderPermissions
         */
        public static SdGuestUser ToSdGuestUser( this Role role )
        {
            return new SdGuestUser
            {
                loginID = role.Id,
                sdGuestUserInfo = new SdGuestUserInfo
                {
                    login = role.UserName,
                    fullName = role.Name ?? string.Empty,
                    password = string.Empty,
                    companyName = string.Empty,
                    phoneNumber = string.Empty       
                },
                /*
                 * the role's permissions are translated one by one into
                 * sdFolderPermissions; without permissions the list is empty.
                 */
                sdFolderPermissions = role.Permissions == null ?
                    new List<SdFolderPermission>() : 
                    role.Permissions.Select(x => x.ToSdFolderPermission()).ToList()
            };
        }
        
        /// <summary>
        /// Uses the given permission list as is and stamps every entry with the role's UserID, so
        /// the caller's list is changed in place; UserID must have a value or reading Value throws.
        /// </summary>
        public static SdGuestUser ToSdGuestUser(this Role role, List<SdFolderPermission> permissions)
        {
            permissions.ForEach(x => x.loginID = role.UserID.Value);
            return new SdGuestUser
            {
                loginID = role.Id,
                sdGuestUserInfo = new SdGuestUserInfo
                {
                    login = role.UserName,
                    fullName = role.Name ?? string.Empty,
                    password = string.Empty,
                    companyName = string.Empty,
                    phoneNumber = string.Empty
                },
                sdFolderPermissions = permissions
            };
        }
    }
}
