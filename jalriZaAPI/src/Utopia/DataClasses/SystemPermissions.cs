using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    /// <summary>
    /// Groups the system-wide permission flags by area. Each property holds a full SystemPermission
    /// with name, description and flags, not just a bool. An area missing from the JSON stays null.
    /// </summary>
    public class SystemPermissions
    {
        /// <summary>
        /// Gets and sets the permission for users
        /// </summary>
        [JsonProperty("users")]
        public SystemPermission Users { get; set; }

        /// <summary>
        /// Gets and sets the permission for guests
        /// </summary>
        [JsonProperty("guests")]
        public SystemPermission Guests { get; set; }

        /// <summary>
        /// Gets and sets the permission for groups
        /// </summary>
        [JsonProperty("groups")]
        public SystemPermission Groups { get; set; }

        /// <summary>
        /// Gets and sets the permission for profile
        /// </summary>
        [JsonProperty("profiles")]
        public SystemPermission Profiles { get; set; }

        /// <summary>
        /// Gets and sets the permission for node management
        /// </summary>
        [JsonProperty("nodeManagement")]
        public SystemPermission NodeManagement { get; set; }

        /// <summary>
        /// Gets and sets the permission for templates
        /// </summary>
        [JsonProperty("templates")]
        public SystemPermission Templates { get; set; }

        /// <summary>
        /// Gets and sets the permission for system settings
        /// </summary>
        [JsonProperty("systemSettings")]
        public SystemPermission SystemSettings { get; set; }

        /// <summary>
        /// Gets and sets the permission for node override
        /// </summary>
        [JsonProperty("nodeOverride")]
        public SystemPermission NodeOverride { get; set; }

    }

    /// <summary>
    /// One permission entry. Enabled and Visible are separate flags, so a permission can be granted
    /// and still be hidden from display.
    /// </summary>
    public class SystemPermission
    {
        /// <summary>
        /// Gets and sets the name of the permission
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets and sets the description of the permission
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets and sets the value of the permission
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets and sets the visibility of the permission
        /// </summary>
        [JsonProperty("visible")]
        public bool Visible { get; set; }
    }
}
