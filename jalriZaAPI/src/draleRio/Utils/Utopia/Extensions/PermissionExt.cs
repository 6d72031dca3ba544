/*
 * Three overloads map a Permission to an SdFolderPermission, each copying Write and Delete and
 * setting member, notify and editPermission to false. They differ only in where folderID comes
 * from and whether the folder and fullName fields are filled.
 */
using efcCore.Classes.Util.SecureDrawer;
using jalriZa.API.Utopia.DataClasses;

namespace draleRio.Utils.Utopia.Extensions
{
	public static class PermissionExt
	{
		public static SdFolderPermission ToSdFolderPermission(this Permission permission)
		{
			return new SdFolderPermission
			{
				id = (int) permission.Id,
				folderID = (int) permission.NodeID,
				folder = string.Empty,
				fullName = string.Empty,
				companyName = string.Empty,
				member = false,
				write = permission.Write,
				delete = permission.Delete,
				notify = false,
				editPermission = false
			};
		}

		/// <summary>
		/// folderID comes from the given node instead of the permission's NodeID.
		/// </summary>
		public static SdFolderPermission ToSdFolderPermission(this Permission permission, Node node)
		{
			return new SdFolderPermission
			{
				id = (int) permission.Id,
				folderID = (int) node.Id,
				folder = string.Empty,
				fullName = string.Empty,
				companyName = string.Empty,
				member = false,
				write = permission.Write,
				delete = permission.Delete,
				notify = false,
				editPermission = false
			};
		}

		/// <summary>
		/// Also fills folder with the node's name and fullName with the role's name.
		/// </summary>
		public static SdFolderPermission ToSdFolderPermission(this Permission permission, Node node, Role role)
		{
			return new SdFolderPermission
			{
				id = (int) permission.Id,
				folderID = (int) node.Id,
				folder = node.Name,
				fullName = role.Name,
				companyName = string.Empty,
				member = false,
				write = permission.Write,
				delete = permission.Delete,
				notify = false,
				editPermission = false
			};
		}
	}
}
