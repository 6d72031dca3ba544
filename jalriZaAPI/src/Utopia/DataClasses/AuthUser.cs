/*
 * Authentication payloads. AuthUser describes a signed-in user, SelectAuthAccounts carries either
 * one chosen AuthAccount or a list to choose from, and AuthAccount holds the per-account token,
 * role and permissions.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
	public class AuthUser
	{
		[JsonProperty("accountID")]
		public int AccountID { get; set; }

		[JsonProperty("userID")]
		public int UserID { get; set; }

		[JsonProperty("accessToken")]
		public Guid AccessToken { get; set; }

		/// <summary>
		/// Typed as RoleEnum here, while AuthAccount.UserType is a plain string.
		/// </summary>
		[JsonProperty("userType")]
		public RoleEnum UserType { get; set; }

		[JsonProperty("displayName")]
		public string DisplayName { get; set; }

		[JsonProperty("systemPermissions")]
		public SystemPermissions SystemPermissions { get; set; }

		[JsonProperty("multipleAccounts")]
		public bool MultipleAccounts { get; set; }
	}

	/// <summary>
	/// TokenManager.GetAuthAccount uses AuthAccount when it is non-null and otherwise picks the
	/// single entry in AuthAccounts whose Identifier matches.
	/// </summary>
	public class SelectAuthAccounts
	{
		[JsonProperty("authAccount")]
		public AuthAccount AuthAccount { get; set; }

		[JsonProperty("authAccounts")]
		public List<AuthAccount> AuthAccounts { get; set; }
	}

	public class AuthAccount
	{
		[JsonProperty("userID")]
		public int UserID { get; set; }

		[JsonProperty("roleID")]
		public int RoleID { get; set; }

		[JsonProperty("accountName")]
		public string AccountName { get; set; }

		[JsonProperty("userType")]
		public string UserType { get; set; }

		[JsonProperty("accessToken")]
		public Guid AccessToken { get; set; }

		[JsonProperty("systemPermissions")]
		public SystemPermissions SystemPermissions { get; set; }

		/// <summary>
		/// Compared as a string against the login's mappingIdentifier in
		/// TokenManager.GetAuthAccount.
		/// </summary>
		[JsonProperty("identifier")]
		public Guid Identifier { get; set; }
	}
}
