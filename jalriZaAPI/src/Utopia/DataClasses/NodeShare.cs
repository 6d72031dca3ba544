/*
 * Shares a list of nodes with a list of roles under one Permission, with optional node triggers
 * and a message. Only one Permission object is sent, whatever the number of roles and nodes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class NodeShare
    {
        [JsonProperty("nodeIds")]
        public List<Int64> NodeIds { get; set; }
        
        [JsonProperty("roles")]
        public List<Role> Roles { get; set; }
        
        [JsonProperty("permission")]
        public Permission Permission { get; set; }
        
        [JsonProperty("nodeTriggers")]
        public List<NodeTrigger> NodeTriggers { get; set; }
        
        [JsonProperty("message")]
        public String Message { get; set; }
    } // Class
} // Namespace
