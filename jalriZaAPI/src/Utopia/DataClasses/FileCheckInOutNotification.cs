/*
 * Reports a check-in or check-out on one node, optionally naming the role involved.
 */
using System;
using Newtonsoft.Json;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
    public class FileCheckInOutNotification
    {
        [JsonProperty("nodeID")]
        public Int64 NodeID { get; set; }

        [JsonProperty("operation")]
        public CheckInOutOperationEnum Operation { get; set; }

        /// <summary>
        /// Nullable, so the role ID may be absent.
        /// </summary>
        [JsonProperty("roleID")]
        public Int32? RoleID { get; set; }
    } // Class
} // Namespace
