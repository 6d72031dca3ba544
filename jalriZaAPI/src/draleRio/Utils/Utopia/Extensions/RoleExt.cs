/*
 * Converts a Role to group info and reads its system permission flags.
 */
using efcCore.Classes.Util.SecureDrawer;
using jalriZa.API.Utopia.DataClasses;

namespace draleRio.Utils.Utopia.Extensions
{
	public static class RoleExt
	{
		public static SdUserGroupInfo ToSdUserGroupInfo(this Role role)
		{
			return new SdUserGroupInfo()
			{
				id = role.Id,
				name = role.Name
			};
		}

		public static bool PermissionToAllDrawers(this Role role)
		{
			return role.SystemPermissions.NodeOverride.Enabled;
		}

		public static bool PermissionToGuestUsers(this Role role)
		{
			return role.SystemPermissions.Guests.Enabled;
		}

		/// <summary>
		/// Root here requires four flags, Templates as well as Users, Groups and Profiles.
		/// </summary>
		public static bool PermissionToRoot(this Role role)
		{
			return role.SystemPermissions.Users.Enabled &&
				role.SystemPermissions.Groups.Enabled &&
				role.SystemPermissions.Profiles.Enabled &&
				role.SystemPermissions.Templates.Enabled;
		}
	}
}
