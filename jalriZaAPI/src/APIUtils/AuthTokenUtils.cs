/*
 * Packs and unpacks a colon-separated client token whose fields are, in order, access token,
 * refresh token, account id and user id. CreateFromUtopiaCredentials joins the four fields. Each
 * getter splits on ':' and picks one field by its position, returning null or 0 when that field is
 * missing or does not parse. A token with exactly two fields is treated as legacy.
 */
using System;
using System.Linq;
using jalriZa.API.Utopia.DataClasses;

namespace jalriZa.API.APIUtils
{
    public static class AuthTokenUtils
    {
        /// <summary>
        /// True only when splitting on ':' gives exactly two parts, e.g. "abc:def". A four-field
        /// token from CreateFromUtopiaCredentials is not legacy, and a null token throws here.
        /// </summary>
        public static bool IsLegacyAuthToken(String authToken)
        {
            return authToken.Split(':').Count() == 2;
        }

        public static String GetAccessTokenFromClientToken(String clientToken)
        {
            try
            {
                return clientToken.Split(':')[0];
            }
            catch
            {
                return null;
            }
        }

        public static String GetRefreshTokenFromClientToken(String clientToken)
        {
            try
            {
                return clientToken.Split(':')[1];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads field index 2. A two-field legacy token has no such field, so the index error is
        /// caught and 0 is returned; non-numeric text also gives 0.
        /// </summary>
        public static int GetAccountIdFromClientToken(String clientToken)
        {
            try
            {
                return Convert.ToInt32(clientToken.Split(':')[2]);
            }
            catch
            {
                //if not defined it might client doesn't support this feature! so let's return zero.
                return 0;
            }
        }

        /// <summary>
        /// Same pattern as the account id, but reads field 3 and parses it as a 64-bit value.
        /// </summary>
        public static long GetUserIdFromClientToken(String clientToken)
        {
            try
            {
                return Convert.ToInt64(clientToken.Split(':')[3]);
            }
            catch
            {
                //if not defined it might client doesn't support this feature! so let's return zero.
                return 0;
            }
        }

        /// <summary>
        /// The field order matches the getter indexes 0 to 3; a colon inside any value would shift
        /// every later field.
        /// </summary>
        internal static string CreateFromUtopiaCredentials(UtopiaTokenCredentials utopiaTokenCredentials)
        {
            return string.Format("{0}:{1}:{2}:{3}", utopiaTokenCredentials.AccessToken, utopiaTokenCredentials.RefreshToken, utopiaTokenCredentials.AccountID, utopiaTokenCredentials.UserId);

        }
    }
}
