/*
 * Holds a file's stored details: extension, byte size, creation time, upload outcome and
 * identifier, and an optional checkout role ID.
 */
using System;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class FileInfo
    {
        [JsonProperty("id")]
        public Int64 Id { get; set; }

        [JsonProperty("fileExtension")]
        public String FileExtension { get; set; }

        [JsonProperty("sizeInBytes")]
        public Int64 SizeInBytes { get; set; }

        /// <summary>
        /// Has no DateUtcConverter, unlike the Node dates, so Newtonsoft's default date handling
        /// applies.
        /// </summary>
        [JsonProperty("createdOn")]
        public DateTime Createdon { get; set; }

        [JsonProperty("uploadSuccessful")]
        public Boolean UploadSuccessful { get; set; }

        [JsonProperty("uploadIdentifier")]
        public String UploadIdentifier { get; set; }

        [JsonProperty("checkedOutByRoleID")]
        public Int32? CheckedOutByRoleID { get; set; }
    } // Class
} // Namespace
