/*
 * Holds two reply shapes: whether the caller is authenticated, with a URL for authenticating, and
 * a document reply with a trial-expired flag, an error and a document URL.
 */
using System;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class RightSignatureAuthenticationResponse
    {
        [JsonProperty("isAuthenticated")]
        public Boolean IsAuthenticated { get; set; }

        [JsonProperty("authenticationUrl")]
        public String AuthenticationUrl { get; set; }
    } // Class

    public class RightSignatureResponse
    {
        [JsonProperty("isTrialExpired")]
        public Boolean IsTrialExpired { get; set; }

        [JsonProperty("error")]
        public String Error { get; set; }

        [JsonProperty("documentUrl")]
        public String DocumentUrl { get; set; }
    } // Class
} // Namespace
