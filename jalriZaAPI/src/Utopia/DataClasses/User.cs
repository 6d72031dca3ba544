using System.Collections.Generic;

using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
    /// <summary>
    /// User record. OldPassword and NewPassword are sent together for a password change, and both
    /// are serialized whenever they are set.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Gets or sets the user UserID
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the user userName
        /// </summary>
        [JsonProperty("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the user current password for the current System Account
        /// </summary>
        [JsonProperty("oldPassword")]
        public string OldPassword { get; set; }

        /// <summary>
        /// Gets or sets the user new password for the current System Account
        /// </summary>
        [JsonProperty("newPassword")]
        public string NewPassword { get; set; }

        /// <summary>
        /// Gets or sets the Session Expire
        /// </summary>
        [JsonProperty("sessionExpire")]
        public int SessionExpire { get; set; }

        /// <summary>
        /// Gets or sets the user personal settings
        /// </summary>
        [JsonProperty("settings")]
        public UserSettings Settings { get; set; }

        /// <summary>
        /// Gets or sets the user email settings
        /// </summary>
        [JsonProperty("emailSettings")]
        public List<EmailSetting> EmailSettings { get; set; }

        /// <summary>
        /// Gets a value indicating if the user has authenticated with right signature
        /// </summary>
        [JsonProperty("isRightSignatureAuthenticated")]
        public bool IsRightSignatureAuthenticated { get; set; }
    }

    /// <summary>
    /// Personal settings. Both fields are nullable, so a missing value can be told apart from false
    /// or zero.
    /// </summary>
    public class UserSettings
    {
        /// <summary>
        /// Gets or sets the active email setting for the user
        /// </summary>
        [JsonProperty("activeEmailSettingID")]
        public int? ActiveEmailSettingID { get; set; }

        /// <summary>
        /// Gets or sets whether or not to check the file out on double click
        /// </summary>
        [JsonProperty("checkOutOnDoubleClick")]
        public bool? CheckOutOnDoubleClick { get; set; }
    }

    /// <summary>
    /// Connects a user to a role within one account, including whether that account's workspace is
    /// hidden.
    /// </summary>
    public class UserRolePreference
    {
        /// <summary>
        /// Gets or sets the userID
        /// </summary>
        [JsonProperty("userID")]
        public int UserID { get; set; }

        /// <summary>
        /// Gets or sets the account id
        /// </summary>
        [JsonProperty("accountID")]
        public int AccountID { get; set; }

        /// <summary>
        /// Gets or sets the account name
        /// </summary>
        [JsonProperty("accountName")]
        public string AccountName { get; set; }

        /// <summary>
        /// Gets or sets the role id
        /// </summary>
        [JsonProperty("roleID")]
        public int RoleID { get; set; }

        /// <summary>
        /// Gets or sets the role type
        /// </summary>
        [JsonProperty("roleType")]
        public Enums.RoleEnum RoleType { get; set; }

        /// <summary>
        /// Gets or sets whether or not the account work space should be hidden
        /// </summary>
        [JsonProperty("hideAccountWorkSpace")]
        public bool HideAccountWorkSpace { get; set; }
    }

    /// <summary>
    /// A server-side session. RoleID and AccountID are nullable because a session can exist before
    /// an account or role has been chosen.
    /// </summary>
    public class UserSession
    {
        /// <summary>
        /// Gets or sets the session id
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the user id for the session
        /// </summary>
        [JsonProperty("userID")]
        public int UserID { get; set; }

        /// <summary>
        /// Gets or sets the role id for the session
        /// </summary>
        [JsonProperty("roleID")]
        public int? RoleID { get; set; }

        /// <summary>
        /// Gets or sets the account id for the session
        /// </summary>
        [JsonProperty("accountID")]
        public int? AccountID { get; set; }

        /// <summary>
        /// Gets or sets the created date for the session
        /// </summary>
        [JsonProperty("createdOn")]
        public System.DateTime CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets the last access date for the session
        /// </summary>
        [JsonProperty("lastAccessedOn")]
        public System.DateTime LastAccessedOn { get; set; }

        /// <summary>
        /// Gets or sets the signalR client id for the session
        /// </summary>
        [JsonProperty("signalRClientID")]
        public string SignalRClientID { get; set; }

        /// <summary>
        /// Gets or sets the application id for the session
        /// </summary>
        [JsonProperty("applicationID")]
        public int ApplicationID { get; set; }

        /// <summary>
        /// Gets or sets the ip address for the session
        /// </summary>
        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// Gets or sets auth type that was used to create the session
        /// </summary>
        [JsonProperty("authenticationType")]
        public string AuthenticationType { get; set; }
    }
}
