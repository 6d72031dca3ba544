/*
 * Sends a list of Permission objects for one node, given by its ID.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class PermissionUpdate
    {
        [JsonProperty("nodeID")]
        public Int64 NodeID { get; set; }
        
        [JsonProperty("permissions")]
        public List<Permission> Permissions { get; set; }
    } // Class
} // Namespace
