/*
 * Builds and sends the requests for the Authentication endpoint. The GET overloads put the
 * credentials or an access token in the query string, and the POST methods send an AuthAccount as
 * the JSON body. Every method builds its request through GetRequest, which prefixes "api/" and
 * sets a JSON content type but attaches no cookie. The request then goes to ControllerBase, which
 * sends it and deserializes the reply.
 */
using System;
using System.Net;

using jalriZa.API.APIUtils;
using jalriZa.API.Utopia.DataClasses;

namespace jalriZa.API.Utopia.Controllers
{
    public class AuthenticationController : UtopiaBaseController
    {
        public static AuthLogin Get(string username, string password)
        {
            const string method = "GET";
            // A null username or password becomes an empty string before escaping, so the query
            // always carries both keys, with password placed before userName.
            var request = GetRequest(String.Format("Authentication?password={0}&userName={1}", Uri.EscapeDataString(password ?? String.Empty), Uri.EscapeDataString(username ?? String.Empty)), method);
            // Declares an empty body for the GET request.
            request.ContentLength = 0;

            return ControllerBase.SendAndReceive<AuthLogin>(request);
        }

        /// <summary>
        /// Like the overload above, the token is URL-escaped.
        /// </summary>
        public static SelectAuthAccounts Get(string accessToken)
        {
            const string method = "GET";
            // Unlike the first overload there is no null guard, so a null token makes
            // Uri.EscapeDataString throw ArgumentNullException before any request is built.
            var request = GetRequest(String.Format("Authentication?accessToken={0}", Uri.EscapeDataString(accessToken)), method);
            request.ContentLength = 0;

            return ControllerBase.SendAndReceive<SelectAuthAccounts>(request);
        }

        public static AuthUser Post(AuthAccount authAccount, string accessToken)
        {
            const string method = "POST";
            var request = GetRequest(String.Format("Authentication"), method);
            // Here the token travels in a bearer Authorization header rather than the query
            // string. Only the deserialized AuthUser is kept and the response headers are dropped.
            request.Headers.Add("Authorization", "Bearer " + accessToken);
            return ControllerBase.SendAndReceiveWithHeaders<AuthUser>(request, authAccount).Item1;
        }

        /// <summary>
        /// Returns both parts of the send: Item1 is the deserialized AuthUser and Item2 holds the
        /// response headers. No Authorization header is added.
        /// </summary>
        public static Tuple<AuthUser, WebHeaderCollection> PostWithHeaders(AuthAccount authAccount)
        {
            const string method = "POST";
            var request = GetRequest(String.Format("Authentication"), method);
            return ControllerBase.SendAndReceiveWithHeaders<AuthUser>(request, authAccount);
        }

        public static WebHeaderCollection Post_ReturnHeaders(AuthAccount authAccount)
        {
            const string method = "POST";
            var request = GetRequest(String.Format("Authentication"), method);
            // Same send as PostWithHeaders, but keeps only the response headers.
            return ControllerBase.SendAndReceiveWithHeaders<AuthUser>(request, authAccount).Item2;
        }

        public static HttpWebRequest GetRequest(string apiMethod, string method = "POST")
        {
            UtopiaBaseController.InitURL();

            var request = ControllerBase.GenerateWebRequest("api/" + apiMethod, method);
            request.ContentType = "application/json";

            return request;
        }
    }
}
