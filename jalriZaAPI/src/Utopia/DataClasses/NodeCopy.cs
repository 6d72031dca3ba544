/*
 * Asks to copy a list of source nodes into one destination node, all given by ID.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class NodeCopy
    {
        [JsonProperty("destinationNodeID")]
        public Int64 DestinationNodeID { get; set; }

        [JsonProperty("sourceNodeIDs")]
        public List<Int64> SourceNodeIDs { get; set; }
    } // Class
} // Namespace
