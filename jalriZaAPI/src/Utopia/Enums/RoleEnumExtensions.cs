using Newtonsoft.Json;

namespace jalriZa.API.Utopia.Enums
{
	public static class RoleEnumExtensions
	{
		public static bool IsUserRole(this RoleEnum roleType)
		{
			// Only user roles count (administrators are users too); guests and groups return false.
			switch (roleType)
			{
				case RoleEnum.User:
					return true;

				default:
					return false;
			}
		}
	}
}
