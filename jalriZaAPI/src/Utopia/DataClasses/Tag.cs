using System.Collections.Generic;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    /// <summary>
    /// A tag scoped to one account. NodeIDs lists the nodes that carry the tag and is null when the
    /// JSON leaves it out.
    /// </summary>
    public class Tag
    {
        /// <summary>
        /// Gets or sets the unique identifier for a tag.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the account identifier for a tag.
        /// </summary>
        [JsonProperty("accountID")]
        public int AccountID { get; set; }

        /// <summary>
        /// Gets or sets the name of the specific tag.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Ids of the nodes this tag is applied to.
        /// </summary>
        [JsonProperty("nodeIDs")]
        public List<long> NodeIDs { get; set; }
    }

    /// <summary>
    /// One tag-to-node link; Id names the pairing itself, not the tag or the node.
    /// </summary>
    public class TagNode
    {
        /// <summary>
        /// Gets or sets the unique identifier of the tag/node combo.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the tag.
        /// </summary>
        [JsonProperty("tagID")]
        public long TagID { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the node.
        /// </summary>
        [JsonProperty("nodeID")]
        public long NodeID { get; set; }
    }
}
