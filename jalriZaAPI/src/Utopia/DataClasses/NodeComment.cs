/*
 * Holds one text comment on a node, with its author's name and user ID and the time it was last
 * changed.
 */
using System;
using Newtonsoft.Json;
using draleRio.Utils.Utopia.Extensions;

namespace jalriZa.API.Utopia.DataClasses
{
    public class NodeComment
    {
        [JsonProperty("id")]
        public Int32 Id { get; set; }

        [JsonProperty("nodeID")]
        public Int64 NodeID { get; set; }

        [JsonProperty("createdBy")]
        public String CreatedBy { get; set; }

        [JsonProperty("createdByUserID")]
        public Int32 CreatedByUserID { get; set; }

        /// <summary>
        /// Read and written through DateUtcConverter, like the Node timestamps.
        /// </summary>
        [JsonProperty("modifiedOn")]
        [JsonConverter(typeof(DateUtcConverter))]
        public DateTime ModifiedOn { get; set; }

        [JsonProperty("text")]
        public String Text { get; set; }
    } // Class
} // Namespace
