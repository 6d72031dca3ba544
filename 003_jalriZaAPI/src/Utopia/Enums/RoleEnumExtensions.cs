using Newtonsoft.Json;

namespace jalriZa.API.Utopia.Enums
{
	public static class RoleEnumExtensions
	{
		public static bool IsUserRole(this RoleEnum roleType)
		{
			// Only regular users and administrators count; every other role returns false.
			switch (roleType)
			{
				case RoleEnum.RegularUser:
				case RoleEnum.Administrator:
					return true;

				default:
					return false;
			}
		}
	}
}
