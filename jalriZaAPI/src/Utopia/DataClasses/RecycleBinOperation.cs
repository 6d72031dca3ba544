/*
 * Applies one RecycleBinOperationEnum operation to a list of nodes, sent as full Node objects
 * rather than IDs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
    public class RecycleBinOperation
    {
        [JsonProperty("operation")]
        public RecycleBinOperationEnum Operation { get; set; }

        [JsonProperty("nodes")]
        public List<Node> Nodes { get; set; }
    } // Class
} // Namespace
