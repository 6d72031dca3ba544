/*
 * Defines profiles as named lists of ProfileItem fields within an account, a request to attach a
 * profile to a node, and a node's current profile with its items and a pushdown flag. ProfileItem
 * holds a field's name, type, required flag and position together with a value and its IDs, so
 * Profile, NodeProfile and Role all reuse it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
    public class Profile
    {
        [JsonProperty("id")]
        public Int32 Id { get; set; }

        [JsonProperty("accountID")]
        public Int32 AccountID { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("profileItems")]
        public List<ProfileItem> ProfileItems { get; set; }
    } // Class

    public class NodeProfileRequest
    {
        [JsonProperty("profileID")]
        public Int32 ProfileID { get; set; }

        [JsonProperty("nodeID")]
        public Int64 NodeID { get; set; }
    } // Class

    public class NodeProfile
    {
        /// <summary>
        /// Nullable here, while NodeProfileRequest uses a plain Int32, so a node can report having
        /// no profile ID.
        /// </summary>
        [JsonProperty("profileID")]
        public Int32? ProfileID { get; set; }

        [JsonProperty("nodeID")]
        public Int64 NodeID { get; set; }

        [JsonProperty("profileName")]
        public String ProfileName { get; set; }

        [JsonProperty("profileItems")]
        public List<ProfileItem> ProfileItems { get; set; }

        [JsonProperty("pushdown")]
        public Boolean Pushdown { get; set; }
    } // Class

    public class ProfileItem
    {
        [JsonProperty("id")]
        public Int32 Id { get; set; }
        
        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("type")]
        public ProfileItemTypeEnum Type { get; set; }

        [JsonProperty("value")]
        public String Value { get; set; }
        
        [JsonProperty("required")]
        public Boolean Required { get; set; }

        [JsonProperty("joinID")]
        public Int32 JoinID { get; set; }

        /// <summary>
        /// Int64, wider than the Int32 Id and JoinID.
        /// </summary>
        [JsonProperty("valueID")]
        public Int64 ValueID { get; set; }

        [JsonProperty("include")]
        public Boolean Include { get; set; }

        /// <summary>
        /// Nullable, so an item may carry no position.
        /// </summary>
        [JsonProperty("position")]
        public Int32? Position { get; set; }
    } // Class
} // Namespace
