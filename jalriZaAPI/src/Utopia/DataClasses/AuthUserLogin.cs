/*
 * Plain holder for a user id, an access token and the chosen AuthAccount, with no JSON attributes.
 */
using System;

namespace jalriZa.API.Utopia.DataClasses
{
	public class AuthUserLogin
	{
		public int UserID { get; set; }
		public Guid AccessToken { get; set; }
		public AuthAccount AuthAccount { get; set; }
	}
}
