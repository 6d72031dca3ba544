/*
 * Carries the result of a token refresh: user name and ID, authentication type, Guid access and
 * refresh tokens, the refresh time, and an error.
 */
using System;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class RefreshTokenResponse
    {
        [JsonProperty("authenticationType")]
        public String AuthenticationType { get; set; }

        [JsonProperty("userName")]
        public String UserName { get; set; }

        [JsonProperty("userId")]
        public Int32 UserId { get; set; }

        [JsonProperty("accessToken")]
        public Guid AccessToken { get; set; }

        [JsonProperty("refreshToken")]
        public Guid RefreshToken { get; set; }

        [JsonProperty("lastRefreshedOn")]
        public DateTime LastRefreshedOn { get; set; }

        [JsonProperty("error")]
        public String Error { get; set; }

        /// <summary>
        /// True for any non-empty Error; null or an empty string gives false.
        /// </summary>
        public Boolean HasError { get { return !String.IsNullOrEmpty(Error); } }
    } // Class
} // Namespace
