/*
 * Describes one role's rights on one node: IDs, name, system type, creator and role name, flags
 * for preview, read, write, delete, enforce, admin and restrict, a creation date and a remove
 * flag. PermissionUpdate sends lists of these, and Node and NodeShare each hold one.
 */
using System;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class Permission
    {
        [JsonProperty("id")]
        public Int64 Id { get; set; }

        [JsonProperty("nodeID")]
        public Int64 NodeID { get; set; }

        [JsonProperty("roleID")]
        public Int32 RoleID { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        /// <summary>
        /// A plain Int32, unlike Node.SystemType, which uses NodeEnum.
        /// </summary>
        [JsonProperty("systemType")]
        public Int32 SystemType { get; set; }

        [JsonProperty("createdBy")]
        public String CreatedBy { get; set; }

        [JsonProperty("role")]
        public String Role { get; set; }

        [JsonProperty("preview")]
        public Boolean Preview { get; set; }

        [JsonProperty("read")]
        public Boolean Read { get; set; }

        [JsonProperty("write")]
        public Boolean Write { get; set; }

        [JsonProperty("delete")]
        public Boolean Delete { get; set; }

        [JsonProperty("enforce")]
        public Boolean Enforce { get; set; }

        [JsonProperty("admin")]
        public Boolean Admin { get; set; }

        [JsonProperty("restrict")]
        public Boolean Restrict { get; set; }

        /// <summary>
        /// No DateUtcConverter here, so default date handling applies.
        /// </summary>
        [JsonProperty("createdOn")]
        public DateTime CreatedOn { get; set; }

        [JsonProperty("remove")]
        public Boolean Remove { get; set; }
    } // Class
} // Namespace
