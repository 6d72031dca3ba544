/*
 * Asks to remove shares by node ID, with a flag for removing the node share itself.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class NodeUnshare
    {
        [JsonProperty("removeNodeShare")]
        public Boolean removeNodeShare { get; set; }

        [JsonProperty("removeNodeIDs")]
        public List<Int64> removeNodeIDs { get; set; }
    } // Class
} // Namespace
