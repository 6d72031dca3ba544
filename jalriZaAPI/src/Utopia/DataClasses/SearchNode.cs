using System;
using Newtonsoft.Json;
using draleRio.Utils.Utopia.Extensions;

namespace jalriZa.API.Utopia.DataClasses
{
    /// <summary>
    /// A node found by a search, with its root, parent and creator. ParentID is nullable, so a
    /// top-level node can come back without a parent.
    /// </summary>
    public class SearchNode
    {
        /// <summary>
        /// Gets or sets the search node root id
        /// </summary>
        [JsonProperty("rootID")]
        public long RootID { get; set; }

        /// <summary>
        /// Gets or sets the node id
        /// </summary>
        [JsonProperty("nodeID")]
        public long NodeID { get; set; }

        /// <summary>
        /// Gets or sets the parent node id
        /// </summary>
        [JsonProperty("parentID")]
        public Nullable<long> ParentID { get; set; }

        /// <summary>
        /// Gets or sets the node name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the creation date
        /// </summary>
        [JsonProperty("createdOn")]
        [JsonConverter(typeof(DateUtcConverter))]
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets who created the node
        /// </summary>
        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the search system type
        /// </summary>
        [JsonProperty("systemType")]
        public int SystemType { get; set; }
    }
}
