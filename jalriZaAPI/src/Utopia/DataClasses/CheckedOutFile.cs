/*
 * Pairs a Node with who checked it out, when, and its path.
 */
using System;
using Newtonsoft.Json;
using draleRio.Utils.Utopia.Extensions;

namespace jalriZa.API.Utopia.DataClasses
{
    public class CheckedOutFile
    {
        [JsonProperty("node")]
        public Node Node { get; set; }

        [JsonProperty("checkedOutBy")]
        public String CheckedOutBy { get; set; }

        /// <summary>
        /// The timestamp is read and written through DateUtcConverter rather than Newtonsoft's
        /// default date handling.
        /// </summary>
        [JsonProperty("checkedOutOn")]
        [JsonConverter(typeof(DateUtcConverter))]
        public DateTime CheckedOutOn { get; set; }

        [JsonProperty("path")]
        public String Path { get; set; }
    } // Class
} // Namespace
