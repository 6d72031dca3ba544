using Newtonsoft.Json;
using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
    /// <summary>
    /// Links a role to one account feature; the role is carried as a full object, not as an id.
    /// </summary>
    public class RoleToAccountFeature
    {
        /// <summary>
        /// Gets and sets the id
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets and sets the role info object
        /// </summary>
        [JsonProperty("role")]
        public Role Role { get; set; }

        /// <summary>
        /// Gets and sets the account feature enum
        /// </summary>
        [JsonProperty("accountFeature")]
        public AccountFeatureEnum AccountFeature { get; set; }
    }
}
