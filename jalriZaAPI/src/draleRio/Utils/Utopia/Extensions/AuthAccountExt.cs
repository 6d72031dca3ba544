/*
 * Extension checks that read boolean flags from an AuthAccount's system permissions.
 */
using jalriZa.API.Utopia.DataClasses;

namespace draleRio.Utils.Utopia.Extensions
{
	public static class AuthAccountExt {
		public static bool PermissionToAllDrawers(this AuthAccount account) {
			return account.SystemPermissions.NodeOverride.Enabled;
		}

		public static bool PermissionToGuestUsers(this AuthAccount account) {
			return account.SystemPermissions.Guests.Enabled;
		}

		/// <summary>
		/// Root access needs Users, Groups and Profiles all enabled, and is false when there are no
		/// system permissions.
		/// </summary>
		public static bool PermissionToRoot(this AuthAccount account) {
			if (account.SystemPermissions == null) {
				return false;
			}

			return account.SystemPermissions.Users.Enabled &&
				account.SystemPermissions.Groups.Enabled &&
				account.SystemPermissions.Profiles.Enabled;
		}
	}
}
