/*
 * Describes a role in an account, optionally tied to a user and a profile, with its RoleEnum type,
 * license flag, SystemPermissions, the roles it belongs to, its own members, its Permission list
 * and ProfileItem values. DeletedRole keeps only the IDs, type, name and password. Both carry a
 * Password that JsonIgnore keeps out of JSON in both directions, so it is set only in code.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
    public class Role
    {
        [JsonProperty("id")]
        public Int32 Id { get; set; }

        [JsonProperty("accountID")]
        public Int32 AccountID { get; set; }

        /// <summary>
        /// Nullable, so a role need not name a user.
        /// </summary>
        [JsonProperty("userID")]
        public Int32? UserID { get; set; }

        [JsonProperty("profileID")]
        public Int32? ProfileID { get; set; }

        [JsonProperty("roleType")]
        public RoleEnum RoleType { get; set; }

        [JsonProperty("userName")]
        public String UserName { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("hasLicense")]
        public Boolean HasLicense { get; set; }

        [JsonProperty("systemPermissions")]
        public SystemPermissions SystemPermissions { get; set; }

        /// <summary>
        /// These lists nest full Role objects, so serialized size grows with membership depth.
        /// </summary>
        [JsonProperty("memberOfRoles")]
        public List<Role> MemberOfRoles { get; set; }

        [JsonProperty("roleMembers")]
        public List<Role> RoleMembers { get; set; }

        [JsonProperty("permissions")]
        public List<Permission> Permissions { get; set; }

        [JsonProperty("profileItems")]
        public List<ProfileItem> ProfileItems { get; set; }

        [JsonIgnore]
        public String Password { get; set; }
    } // Class

    public class DeletedRole
    {
        [JsonProperty("id")]
        public Int32 Id { get; set; }

        [JsonProperty("accountID")]
        public Int32 AccountID { get; set; }

        [JsonProperty("userID")]
        public Int32? UserID { get; set; }

        [JsonProperty("roleType")]
        public RoleEnum RoleType { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonIgnore]
        public String Password { get; set; }
    } // Class
} // Namespace
