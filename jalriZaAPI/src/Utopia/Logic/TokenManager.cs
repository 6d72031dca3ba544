/*
 * Keeps a process-wide cache of Utopia credentials keyed by user id and produces credentials for
 * callers. ObtainCredentials logs in with a password and MFA token, picks the account,
 * authenticates for that account's role and caches the result. RetrieveUpdatedCredentials rebuilds
 * credentials from a client token, preferring the cached entry, then refreshes the access token
 * and caches the result when the refresh succeeds.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

using efcCore.Classes.Util.SecureDrawer;

using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.Controllers;
using jalriZa.API.Utopia.DataClasses;

namespace jalriZa.API.Utopia.Logic
{
	public class TokenManager
	{
		private static ConcurrentDictionary<long, UtopiaTokenCredentials> InMemoryCredentials = new ConcurrentDictionary<long, UtopiaTokenCredentials>();
		private static object TokenManagerLocker = new object();

		public static UtopiaTokenCredentials RetrieveUpdatedCredentials(string clientToken)
		{
			UtopiaTokenCredentials utopiaCredentials = TryGetUtopiaCredential(clientToken);

			var accountId = AuthTokenUtils.GetAccountIdFromClientToken(clientToken);

			// A zero account id from the client token skips the refresh and returns null.
			if (accountId != 0)
			{
				utopiaCredentials.AccountID = accountId;
				// The credentials are returned whether or not the refresh succeeds; only a
				// successful refresh updates the cache.
				if (OAuthController.RefreshAccessToken(utopiaCredentials))
				{
					AddOrUpdateInMemoryCredentials(utopiaCredentials.UserId, utopiaCredentials);
				}
				return utopiaCredentials;
			}

			return null;
		}

        public static UtopiaTokenCredentials ObtainCredentials(SdAccountLogin login)
        {
			try
			{
                UtopiaTokenCredentials cred = null;

				cred = OAuthController.GetTokenCredentials(login.login, login.password, login.utopiaMfaToken);

				var result = AuthenticationController.Get(cred.AccessToken);
				var account = GetAuthAccount(login, result);
				

				AuthenticationLogic.Authenticate(cred, account.RoleID);

				if (cred != null)
				{
					AddOrUpdateInMemoryCredentials(cred.UserId, cred);
				}

				return cred;
			}
			catch (Exception)
			{
				// Any failure in the sequence, including a null cred or an unmatched account,
				// surfaces as this one ArgumentException, and the original exception is dropped.
				throw new ArgumentException("Error during Secure Drawer login");
			}
		}

		private static AuthAccount GetAuthAccount(SdAccountLogin login, SelectAuthAccounts accounts)
		{
			if(accounts.AuthAccount != null) return accounts.AuthAccount;

			// With no preselected account, exactly one listed account must have an Identifier
			// string equal to mappingIdentifier; otherwise Single throws, and ObtainCredentials
			// turns that into its ArgumentException.
			return accounts.AuthAccounts[accounts.AuthAccounts.IndexOf(accounts.AuthAccounts.Where(acct => acct.Identifier.ToString() == login.mappingIdentifier).Single())];
		}

		private static UtopiaTokenCredentials TryGetUtopiaCredential(string clientToken)
		{
			var utopiaCredentials = new UtopiaTokenCredentials(clientToken);
			// Only a client token that carries a refresh token consults the cache.
			if (!string.IsNullOrEmpty(utopiaCredentials.RefreshToken))
			{
				if (InMemoryCredentials.TryGetValue(utopiaCredentials.UserId, out utopiaCredentials))
				{
					return utopiaCredentials;
				}
			}

			// On a cache miss, TryGetValue sets the variable to null, which is why a fresh object
			// is built from the token here.
			return new UtopiaTokenCredentials(clientToken);
		}

		public static void AddOrUpdateInMemoryCredentials(long userId, UtopiaTokenCredentials utopiaCredentials)
		{
			// On a first add the caller's own object is stored. For an existing key, a new object
			// copies the incoming fields and sets UserId to the key.
			InMemoryCredentials
				.AddOrUpdate(userId,
							 utopiaCredentials,
							 (key, oldCreds) => new UtopiaTokenCredentials()
                             {
                                 AccessToken = utopiaCredentials.AccessToken,
                                 AccessTokenExpirationUtc = utopiaCredentials.AccessTokenExpirationUtc,
                                 RefreshToken = utopiaCredentials.RefreshToken,
                                 AccountID = utopiaCredentials.AccountID,
                                 UserId = userId
                             });
		}
	}
}
