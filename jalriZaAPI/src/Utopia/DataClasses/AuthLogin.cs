/*
 * Login result as JSON: the user id and access token, plus a refresh token that stays null when
 * absent.
 */
using Newtonsoft.Json;
using System;

namespace jalriZa.API.Utopia.DataClasses
{
	public class AuthLogin
	{
		[JsonProperty("userID")]
		public int UserID { get; set; }

		[JsonProperty("accessToken")]
		public Guid AccessToken { get; set; }

		[JsonProperty("refreshToken")]
		public Guid? RefreshToken { get; set; }

	}
}
