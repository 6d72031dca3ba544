/*
 * Obtains OAuth tokens from the service's Token endpoint, using either the password grant with an
 * optional MFA value or the refresh_token grant. Both paths build an HttpClient that carries Basic
 * client credentials, post form-encoded content, and deserialize the JSON reply into
 * UtopiaTokenCredentials. RefreshAccessToken changes the credentials object it is given in place,
 * while GetTokenCredentials returns a new one. Every call blocks on .Result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.Controllers;
using jalriZa.API.Utopia.DataClasses;
using Newtonsoft.Json;
using System.Net;

namespace jalriZa.API.Utopia.Controllers
{
    public class OAuthController : UtopiaBaseController
    {
        private const string ClientSecret = "YOUR_CLIENT_SECRET";
        private const int ClientId = 7;
        /// <summary>
        /// Built once, when the type is first initialized, from the BaseUrl property, which sets
        /// the live default if no base has been chosen. A base URL set after that point does not
        /// reach this field, so it must be set before the class is first used.
        /// </summary>
        private static string URL = $"{BaseUrl}{"Token"}";
        private const int TokenLifeSpanLeft = 5; // Minutes

        //Constants
        private const string GrantType = "grant_type";
        private const string RefreshTokenType = "refresh_token";
        private const string MfaToken = "mfa_token";

        public static bool RefreshAccessToken(UtopiaTokenCredentials utopiaCredentials)
        {
            // Stays false when the token has more than TokenLifeSpanLeft minutes left. For a token
            // expiring at 12:00, a call at 11:54 returns false with no request sent, and a call at
            // 11:55 or later refreshes it.
            var accessTokenRefreshed = false;
            // Saved because Update copies in the refreshed values, and the reply may not carry the
            // account id. It is written back afterwards.
            var accountId = utopiaCredentials.AccountID;

            //refresh the token if it is about to expire
            if (DateTime.UtcNow >= utopiaCredentials.AccessTokenExpirationUtc - TimeSpan.FromMinutes(TokenLifeSpanLeft))
            {
                try
                {
                    var client = CreateHttpClient();
                    var req = GenerateRefreshTokenRequest(utopiaCredentials.RefreshToken);
                    // The empty relative URI resolves to the client's BaseAddress. Only the form
                    // content of the built message is passed on.
                    var response = client.PostAsync("", req.Content).Result;

                    response.EnsureSuccessStatusCode();
                    string responseBody = response.Content.ReadAsStringAsync().Result;

                    var refreshedUtopiaCredentials = JsonConvert.DeserializeObject<UtopiaTokenCredentials>(responseBody);

                    utopiaCredentials.Update(refreshedUtopiaCredentials);
                    utopiaCredentials.AccountID = accountId;
                    accessTokenRefreshed = true;
                }
                catch (Exception e)
                {
                    // Any failure here, whether network, non-success status or deserialization,
                    // surfaces as this Exception, whose message holds the account id.
                    throw new Exception("Error Refreshing Token: \r\n " + utopiaCredentials.AccountID);
                }
            }

            return accessTokenRefreshed;
        }

        /// <summary>
        /// A 400 reply throws with the response body as its message, and a 200 reply is
        /// deserialized. Any other status returns null.
        /// </summary>
        public static UtopiaTokenCredentials GetTokenCredentials(string username, string password, string mfa = "")
        {
            UtopiaTokenCredentials credentials = null;

            var client = CreateHttpClient();
            var req = GenerateResourceOwnerRequest(username, password, mfa);

            var response = client.PostAsync("", req.Content).Result;

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new Exception(response.Content.ReadAsStringAsync().Result);
            }

            if (response.StatusCode == HttpStatusCode.OK)
            {
                response.EnsureSuccessStatusCode();
                var tokenCredentialsStr = response.Content.ReadAsStringAsync().Result;

                credentials = JsonConvert.DeserializeObject<UtopiaTokenCredentials>(tokenCredentialsStr);
            }

            return credentials;
        }

        #region Http Request Generators

        private static HttpClient CreateHttpClient()
        {
            // The Authorization header is Base64 of the ASCII text "clientId:clientSecret", as
            // Basic authentication requires.
            return new HttpClient()
            {
                BaseAddress = new Uri(URL),
                DefaultRequestHeaders =
                {
                    Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(
                            System.Text.Encoding.ASCII.GetBytes(
                                string.Format("{0}:{1}", ClientId, ClientSecret))))
                }
            };
        }

        private static HttpRequestMessage GenerateResourceOwnerRequest(string username, string password, string mfa)
        {
            var req = GenerateBaseOauthRequest();
            var content = new Dictionary<string, string>();
            content.Add("username", username);
            content.Add("password", password);
            content.Add(GrantType, "password");

            // Null or empty adds no MFA field. A value longer than six characters is sent as
            // mfa_token, and any shorter one, such as "123456", as mfa_security_code.
            if (!string.IsNullOrEmpty(mfa))
            {
                if (mfa.Length > 6)
                    content.Add(MfaToken, mfa);
                else if (mfa.Length >= 0)
                    content.Add("mfa_security_code", mfa);
            }

            req.Content = new FormUrlEncodedContent(content);
            return req;
        }

        private static HttpRequestMessage GenerateRefreshTokenRequest(string refreshToken)
        {
            HttpRequestMessage req = GenerateBaseOauthRequest();
            // Produces the form body grant_type=refresh_token&refresh_token=<token>.
            req.Content = new FormUrlEncodedContent(new Dictionary<string, string> { { GrantType, RefreshTokenType }, { RefreshTokenType, refreshToken } });
            return req;
        }

        private static HttpRequestMessage GenerateBaseOauthRequest()
        {
            return new HttpRequestMessage(HttpMethod.Post, URL)
            {
                Headers = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } }
            };
        }

        private static void UpdateCredentials(UtopiaTokenCredentials utCreds, HttpResponseMessage response)
        {
        }

        #endregion Http Request Generators
    }
}
