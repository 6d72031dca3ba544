/*
 * Holds one sending account: address, server host and port, user name, password and an SSL flag,
 * each under a JSON name.
 */
using System;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class EmailSetting
    {
        [JsonProperty("id")]
        public Int32 Id { get; set; }

        [JsonProperty("emailAddress")]
        public String EmailAddress { get; set; }

        [JsonProperty("serverAddress")]
        public String ServerAddress { get; set; }

        [JsonProperty("serverPort")]
        public Int32 ServerPort { get; set; }

        [JsonProperty("userName")]
        public String UserName { get; set; }

        /// <summary>
        /// Mapped with JsonProperty, so serialization writes the password as plain text.
        /// </summary>
        [JsonProperty("password")]
        public String Password { get; set; }

        [JsonProperty("enableSSL")]
        public Boolean EnableSSL { get; set; }
    } // Class
} // Namespace
