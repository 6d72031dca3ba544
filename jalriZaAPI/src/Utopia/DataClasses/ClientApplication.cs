/*
 * Describes a registered client application with its name, website, description and organization,
 * terms-of-use and enabled flags, a refresh-token permission, a Guid secret and an optional
 * required account feature.
 */
using System;
using jalriZa.API.Utopia.Enums;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class ClientApplication
    {
        [JsonProperty("id")]
        public Int32 Id { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("website")]
        public String Website { get; set; }

        [JsonProperty("description")]
        public String Description { get; set; }

        [JsonProperty("organization")]
        public String Organization { get; set; }

        [JsonProperty("acceptedTermsOfUse")]
        public Boolean AcceptedTermsOfUse { get; set; }

        /// <summary>
        /// Carries a JsonProperty like the other fields, so serializing this object writes the
        /// secret out.
        /// </summary>
        [JsonProperty("applicationSecret")]
        public Guid ApplicationSecret { get; set; }

        [JsonProperty("isEnabled")]
        public Boolean IsEnabled { get; set; }

        [JsonProperty("allowRefreshToken")]
        public Boolean AllowRefreshToken { get; set; }

        /// <summary>
        /// Nullable, so it stays null when the JSON omits it or sends null.
        /// </summary>
        [JsonProperty("requiredAccountFeatureType")]
        public AccountFeatureEnum? RequiredAccountFeatureType { get; set; }
    } // Class
} // Namespace
