/*
 * Pairs a deleted Node with its deletion time and path; the time uses default date handling.
 */
using System;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    public class RecycleBinItem
    {
        [JsonProperty("node")]
        public Node Node { get; set; }

        [JsonProperty("dateDeleted")]
        public DateTime DateDeleted { get; set; }

        [JsonProperty("path")]
        public String Path { get; set; }
    } // Class
} // Namespace
