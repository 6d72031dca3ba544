/*
 * Asks to change one node's password, giving the current password alongside the new one, both as
 * plain JSON strings.
 */
using System;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class FilePasswordUpdateRequest
    {
        [JsonProperty("nodeID")]
        public Int64 NodeID { get; set; }

        [JsonProperty("currentPassword")]
        public String CurrentPassword { get; set; }

        [JsonProperty("newPassword")]
        public String NewPassword { get; set; }
    } // Class
} // Namespace
