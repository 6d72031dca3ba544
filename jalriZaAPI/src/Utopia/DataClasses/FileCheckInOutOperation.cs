/*
 * Requests a check-in or check-out on one node by ID; it carries no role, unlike the notification
 * shape.
 */
using System;
using Newtonsoft.Json;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
    public class FileCheckInOutOperation
    {
        [JsonProperty("nodeID")]
        public Int64 NodeID { get; set; }

        [JsonProperty("operation")]
        public CheckInOutOperationEnum Operation { get; set; }
    } // Class
} // Namespace
