/*
 * Holds branding settings keyed by Id and Cname, with a color, CSS file, image, an integer
 * grayscale value and an active flag, each mapped to a camelCase JSON name.
 */
using System;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class Branding
    {
        [JsonProperty("id")]
        public Int32 Id { get; set; }

        [JsonProperty("cname")]
        public String Cname { get; set; }

        [JsonProperty("color")]
        public String Color { get; set; }

        [JsonProperty("cssFile")]
        public String CssFile { get; set; }

        [JsonProperty("image")]
        public String Image { get; set; }

        [JsonProperty("grayscale")]
        public Int32 Grayscale { get; set; }

        [JsonProperty("active")]
        public Boolean Active { get; set; }
    } // Class
} // Namespace
