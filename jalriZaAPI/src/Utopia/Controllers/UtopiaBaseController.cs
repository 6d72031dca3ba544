/*
 * Shared base for the service controllers: it keeps the base URL in ControllerBase._BaseUrl, sets
 * it to the live address on first need, and adds the bearer Authorization header.
 */
using jalriZa.API.APIUtils;
using System;
using System.Net;

namespace jalriZa.API.Utopia.Controllers
{
    public abstract class UtopiaBaseController : ControllerBase        
    {
        /// <summary>
        /// Hides ControllerBase's BaseUrl. Reading it sets the default first, so it never returns
        /// empty.
        /// </summary>
        public new static String BaseUrl
        {
            get
            {
                InitURL();
                return ControllerBase._BaseUrl;
            }
            set
            {
                ControllerBase._BaseUrl = value;
            }
        }

        public static void SetBaseToDefault()
        {
            SetBaseToLive();
        }

        public static void InitURL()
        {
            // A base already chosen, whether local, testing or live, is left unchanged. Only an
            // empty one is set to the default.
            if (String.IsNullOrEmpty(_BaseUrl))
            {
                SetBaseToDefault();
            }
        }

        public static void SetBaseToLocal()
        {
            BaseUrl = "http://localhost:54297/";
        }

        public static void SetBaseToTesting()
        {
            _BaseUrl = "https://app-staging.docvault.example/";
        }

        public static void SetBaseToLive()
        {
            _BaseUrl = "https://app.docvault.example/";
        }

        protected static void AddCookie(WebRequest webRequest, String authToken)
        {
            // The value is sent as a bearer token in the Authorization header, not as a cookie.
            webRequest.Headers.Add("Authorization", "Bearer " + authToken);
        }
    }
}
