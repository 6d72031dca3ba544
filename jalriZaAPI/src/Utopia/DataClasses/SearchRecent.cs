using System;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    /// <summary>
    /// One entry in a user's recent searches; Request holds the search as a plain string.
    /// </summary>
    public class SearchRecent
    {
        /// <summary>
        /// Gets or sets the recent item id
        /// </summary>
        [JsonProperty("id")]
        public long ID { get; set; }

        /// <summary>
        /// Gets or sets the search time
        /// </summary>
        [JsonProperty("searchedOn")]
        public DateTime SearchedOn { get; set; }

        /// <summary>
        /// Gets or sets the search request
        /// </summary>
        [JsonProperty("request")]
        public string Request { get; set; }
    }
}
