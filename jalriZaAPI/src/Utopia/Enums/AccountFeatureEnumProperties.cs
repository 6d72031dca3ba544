namespace jalriZa.API.Utopia.Enums
{
	/// <summary>
	/// Account feature enum properties
	/// </summary>
	public class AccountFeatureEnumProperties
	{
		/// <summary>
		/// Only these features may be assigned; every other value is rejected.
		/// </summary>
		public static readonly AccountFeatureEnum[] AssignableAccountFeatures =
		{
			AccountFeatureEnum.UserLicense,
			AccountFeatureEnum.GuestUserLicense,
			AccountFeatureEnum.SideKickLicense,
			AccountFeatureEnum.MobileAppLicense,
			AccountFeatureEnum.ZonalOCRLicense
		};

		/// <summary>
		/// Can the feature be assigned to an account.
		/// </summary>
		public static bool CanAssignFeature(AccountFeatureEnum accountFeature)
		{
			// Linear scan; the list is short and fixed.
			for (int i = 0; i < AssignableAccountFeatures.Length; i++)
			{
				if (AssignableAccountFeatures[i] == accountFeature)
				{
					return true;
				}
			}

			return false;
		}
	}
}
