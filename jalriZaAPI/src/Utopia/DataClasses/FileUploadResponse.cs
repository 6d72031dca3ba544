/*
 * Defines two upload shapes: a request naming the node, an optional existing identifier and the
 * total length, and a reply giving the node, upload identifier, name, total size and bytes
 * received so far.
 */
using System;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class UploadRequest
    {
        [JsonProperty("nodeID")]
        public Int64 NodeID { get; set; }

        [JsonProperty("existingIdentifier")]
        public String ExistingIdentifier { get; set; }

        [JsonProperty("length")]
        public Int64 Length { get; set; }
    } // Class

    public class UploadFileResponse
    {
        [JsonProperty("nodeID")]
        public Int64 NodeID { get; set; }

        [JsonProperty("uploadIdentifier")]
        public String UploadIdentifier { get; set; }

        [JsonProperty("sizeInBytes")]
        public Int64 SizeInBytes { get; set; }
        
        /// <summary>
        /// Counted separately from SizeInBytes, so the two values can differ.
        /// </summary>
        [JsonProperty("uploadedBytes")]
        public Int64 UploadedBytes { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }
    } // Class
} // Namespace
