/*
 * Describes one item in a node tree: its IDs, parent ID, name, size, creator and times, with a
 * Permission, FileInfo, NodeEnum type and NodeLink nested as objects, plus flags for children,
 * sharing, template status and what may be dropped into it. Nested objects serialize inline, so
 * one Node in JSON carries its permission and file details with it.
 */
using System;
using Newtonsoft.Json;
using draleRio.Utils.Utopia.Extensions;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
    public class Node
    {
        [JsonProperty("id")]
        public Int64 Id { get; set; }

        [JsonProperty("accountID")]
        public Int32 AccountID { get; set; }

        [JsonProperty("workspaceID")]
        public Int32 WorkspaceID { get; set; }

        /// <summary>
        /// Nullable, unlike Id, so a node may have no parent ID.
        /// </summary>
        [JsonProperty("parentID")]
        public Int64? ParentID { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("size")]
        public Int64 Size { get; set; }

        [JsonProperty("permission")]
        public Permission Permission { get; set; }

        [JsonProperty("createdBy")]
        public String CreatedBy { get; set; }

        /// <summary>
        /// Both timestamps go through DateUtcConverter, unlike FileInfo.Createdon.
        /// </summary>
        [JsonProperty("createdOn")]
        [JsonConverter(typeof(DateUtcConverter))]
        public DateTime CreatedOn { get; set; }

        [JsonProperty("modifiedOn")]
        [JsonConverter(typeof(DateUtcConverter))]
        public DateTime ModifiedOn { get; set; }

        /// <summary>
        /// Null after deserialization if the JSON omits it.
        /// </summary>
        [JsonProperty("fileInfo")]
        public FileInfo FileInfo { get; set; }

        [JsonProperty("systemType")]
        public NodeEnum SystemType { get; set; }

        [JsonProperty("nodeLink")]
        public NodeLink NodeLink { get; set; }

        [JsonProperty("hasChildren")]
        public Boolean HasChildren { get; set; }

        [JsonProperty("canShare")]
        public Boolean CanShare { get; set; }

        [JsonProperty("isTemplate")]
        public Boolean IsTemplate { get; set; }

        [JsonProperty("allowFileDrop")]
        public Boolean AllowFileDrop { get; set; }

        [JsonProperty("allowFolderDrop")]
        public Boolean AllowFolderDrop { get; set; }

        [JsonProperty("allowDrawerDrop")]
        public Boolean AllowDrawerDrop { get; set; }
    } // Class
} // Namespace
