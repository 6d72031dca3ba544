/*
 * Ties a parent node to a child node by their IDs, under its own Int32 Id.
 */
using Newtonsoft.Json;
using System;

namespace jalriZa.API.Utopia.DataClasses
{
    public class NodeLink
    {
        [JsonProperty("id")]
        public Int32 Id { get; set; }

        [JsonProperty("parentNodeID")]
        public Int64 ParentNodeID { get; set; }

        [JsonProperty("childNodeID")]
        public Int64 ChildNodeID { get; set; }
    } // Class
} // Namespace
