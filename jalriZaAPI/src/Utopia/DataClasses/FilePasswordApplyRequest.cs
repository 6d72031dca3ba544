/*
 * Asks for a FilePasswordOperationEnum operation on one node, with a new password for it.
 */
using System;
using Newtonsoft.Json;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
    public class FilePasswordApplyRequest
    {
        [JsonProperty("nodeID")]
        public Int64 NodeID { get; set; }

        [JsonProperty("newPassword")]
        public String NewPassword { get; set; }

        [JsonProperty("operation")]
        public FilePasswordOperationEnum Operation { get; set; }
    } // Class
} // Namespace
