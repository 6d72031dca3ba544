/*
 * Holds an access and refresh token pair with an expiry, a user id and an account id. An instance
 * is read from JSON or built from a client token string through AuthTokenUtils. Update copies
 * another instance's values into this one in place.
 */
using System;
using Newtonsoft.Json;
using jalriZa.API.APIUtils;

namespace jalriZa.API.Utopia.DataClasses
{
    public class UtopiaTokenCredentials
    {
        /// <summary>
        /// Leaves every value at its default, and Json.NET uses it when deserializing.
        /// </summary>
        public UtopiaTokenCredentials()
        {

        }

        public UtopiaTokenCredentials(string clientToken)
        {
            AccessToken = AuthTokenUtils.GetAccessTokenFromClientToken(clientToken);
            RefreshToken = AuthTokenUtils.GetRefreshTokenFromClientToken(clientToken);
            AccountID = AuthTokenUtils.GetAccountIdFromClientToken(clientToken);
            UserId = AuthTokenUtils.GetUserIdFromClientToken(clientToken);
            // The expiry is set to the current UTC time rather than read from the token. MfaToken
            // is left null.
            AccessTokenExpirationUtc = DateTime.UtcNow;
        }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty(".expires")]
        public DateTime? AccessTokenExpirationUtc { get; set; }

        [JsonProperty("mfa_token")]
        public string MfaToken { get; set; }

        [JsonProperty("user_id")]
        public long UserId { get; set; }

        /// <summary>
        /// Without a JsonProperty attribute, Json.NET maps this property under its member name
        /// AccountID.
        /// </summary>
        public long AccountID { get; set; }

        /// <summary>
        /// Copies five values but not MfaToken, which keeps its old value. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public void Update(UtopiaTokenCredentials utopiaToken)
        {
            this.RefreshToken = utopiaToken.RefreshToken;
            this.AccessToken = utopiaToken.AccessToken;
            this.AccessTokenExpirationUtc = utopiaToken.AccessTokenExpirationUtc;
            this.AccountID = utopiaToken.AccountID;
            this.UserId = utopiaToken.UserId;
        }
    }
}
