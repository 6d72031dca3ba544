/*
 * Records one version of a node's file: its ID, the node, whether it is the active version, and
 * the creating user and time.
 */
using System;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class FileVersion
    {
        [JsonProperty("id")]
        public Int64 Id { get; set; }

        [JsonProperty("nodeId")]
        public Int64 NodeId { get; set; }

        [JsonProperty("isActive")]
        public Boolean IsActive { get; set; }

        [JsonProperty("createdByUserId")]
        public Int32 CreatedByUserId { get; set; }

        [JsonProperty("createdByUser")]
        public String CreatedByUser { get; set; }

        /// <summary>
        /// Uses default date handling, with no DateUtcConverter.
        /// </summary>
        [JsonProperty("createdOn")]
        public DateTime CreatedOn { get; set; }
    } // Class
} // Namespace
