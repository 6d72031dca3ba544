namespace jalriZa.API.Utopia.Enums
{
    /// <summary>
    /// Enum to specify features on an Account.
    /// </summary>
    public enum AccountFeatureEnum
    {
        /// <summary>
        /// Numbering starts at 1, so no member has the value 0.
        /// </summary>
        UserLicense = 1,
        GuestUserLicense = 2,
        RetentionFeature = 3,
        FileStorageSize = 4,
        FileVersioning = 5,
        AdvancedTemplates = 6,
        CheckInOut = 7,
        AccusoftPreview = 8,
        SideKickLicense = 9,
        MobileAppLicense = 10,
        ZonalOCRLicense = 11
    }

    /// <summary>
    /// Enum to specify the status on an Account.
    /// </summary>
    public enum AccountStatusEnum
    {
        /// <summary>
        /// Enabled is 0 and therefore the default. Disabled is 1 and Purged 2 by implicit
        /// numbering, so inserting a member shifts the later ones.
        /// </summary>
        Enabled = 0,
        Disabled,
        Purged,
    }

    /// <summary>
    /// Enum to specify the type of Account.
    /// </summary>
    public enum AccountTypeEnum
    {
        /// <summary>
        /// With no explicit values, SecureDrawer is 0 and Express is 1.
        /// </summary>
        SecureDrawer,
        Express
    }

    /// <summary>
    /// Enum to specify how the Audit Log is to be sorted.
    /// </summary>
    public enum AuditLogOrderEnum
    {
        /// <summary>
        /// Values run 0 to 9 in pairs: ascending orders are even, descending orders are odd.
        /// </summary>
        DateAscending = 0,
        DateDescending,
        UserAscending,
        UserDescending,
        ActionAscending,
        ActionDescending,
        CategoryAscending,
        CategoryDescending,
        SystemAscending,
        SystemDescending
    }

    /// <summary>
    /// Enum to specify the operation to be performed with the check in and check out
    /// feature.
    /// </summary>
    public enum CheckInOutOperationEnum
    {
        CheckIn = 0,
        CheckOut
    }

    /// <summary>
    /// Enum to specify an email type.
    /// </summary>
    public enum EmailEnum
    {
        /// <summary>
        /// 4 is not a member; numbering jumps from Status to PasswordReset.
        /// </summary>
        NewAccount = 1,
        NewUser = 2,
        Status = 3,
        PasswordReset = 5,
        TestEmail = 6
    }

    /// <summary>
    /// Enum to specify the different types of exceptions
    /// </summary>
    public enum ExceptionType
    {
        None = 0, //no exceptions occured
        Exception, //other exceptions
        /// <summary>
        /// Conflict is 2 by implicit numbering.
        /// </summary>
        Conflict //409 exception
    }

    /// <summary>
    /// Enum to specify the operation to be performed with the file password feature.
    /// </summary>
    public enum FilePasswordOperationEnum
    {
        CheckPassword = 0,
        ApplyPassword,
        UpdatePassword,
        DeletePassword
    }

    /// <summary>
    /// Enum to specify what inheritance option is associated with a node.
    /// </summary>
    public enum InheritanceEnum
    {
        None,
        AppliesToAllChildren,
        AppliesToAllFiles,
        CopyToAllFiles
    }

    /// <summary>
    /// Enum to specify the different types of nodes that exist.
    /// </summary>
    public enum NodeEnum
    {
        /// <summary>
        /// The values are explicit with a gap from 8 to 10, so entries keep their numbers if the
        /// list is edited.
        /// </summary>
        Account = 1,
        Shared = 2,
        Linked = 3,
        Cabinet = 4,
        Drawer = 5,
        Folder = 6,
        File = 7,
        TemplateLibrary = 11,
        Template = 12,
        TemplateFolder = 13,
        TemplateFile = 14,
    }


    public enum PermanentFileStorageTypeEnum
    {
        /// <summary>
        /// With no explicit values, AzureBlobStorage is 0 and AWS_S3 is 1.
        /// </summary>
        AzureBlobStorage,
        AWS_S3
    }

    /// <summary>
    /// Enum to specify the different item types that can be contained in a profile.
    /// </summary>
    public enum ProfileItemTypeEnum
    {
        Text,
        Email,
        Number,
        Date,
        PhoneNumber,
        CheckBox
    }

    /// <summary>
    /// Enum to specify what level of protection is associated with a node.
    /// </summary>
    public enum ProtectionLevelEnum
    {
        None,
        Edit,
        Delete,
        EditAndDelete
    }

    /// <summary>
    /// Enum to specify the recent node type.
    /// </summary>
    public enum RecentNodeTypeEnum
    {
        Uploads = 0,
        Downloads,
        All
    }

    /// <summary>
    /// Enum to specify the operation to be performed with the recycle bin feature.
    /// </summary>
    public enum RecycleBinOperationEnum
    {
        Restore = 0,
        RestoreAll,
        Purge,
        PurgeAll
    }

    /// <summary>
    /// Enum to specify the different roles.
    /// </summary>
    public enum RoleEnum
    {
        /// <summary>
        /// User is 2 and Group is 3. 0 is not a member, so default(RoleEnum) has no name.
        /// </summary>
        Guest = 1,
        User,
        Group
    }

    /// <summary>
    /// Enum to specify the different actions that can be taken on the system.
    /// </summary>
    public enum SystemActionEnum
    {
        /// <summary>
        /// Grouped by hundreds. Implicit members count up from the preceding explicit value, e.g.
        /// FileView is 104 and PasswordRemoved is 602.
        /// </summary>
        Create = 1,
        Read,
        Update,
        Delete,
        NodeApplyTemplate,
        NodeRestore,
        NodePurged,
        FileUpload = 100,
        FileDownload,
        FileCheckOut,
        FileCheckIn,
        FileView,
        NodeLegacyMappingCreated = 204,
        EmailQueued = 300,
        EmailSent,
        NodeShare = 400,
        AddedToAccount = 500,
        PasswordSet = 600,
        PasswordUpdated,
        PasswordRemoved,
        Login = 700,
    }

    /// <summary>
    /// Enum to specify the different system controllers.
    /// </summary>
    public enum SystemPermissionEnum
    {
        Users = 0,
        Guests,
        Groups,
        Profiles,
        Templates,
        NodePermissionOverride,
        SystemSettings,
        NodeManagement
    }

    /// <summary>
    /// Enum to specify the different types of entities that can exist in the system.
    /// </summary>
    public enum SystemTypeEnum
    {
        Node,
        NodeShare,
        User,
        Group,
        Guest,
        NodeComment,
        Email
    }

    /// <summary>
    /// Enum to specify the different actions that can be taken by a trigger
    /// </summary>
    public enum TriggerActionEnum
    {
        /// <summary>
        /// None is 0 and therefore the default.
        /// </summary>
        None = 0,
        Delete,
        Move,
        Copy,
        Email,
        RemoveAccess
    }

    /// <summary>
    /// Enum to specify the different pieces of information that a trigger can save about an action.
    /// </summary>
    public enum TriggerInfoEnum
    {
        /// <summary>
        /// RoleID is 2. There is no 0 member.
        /// </summary>
        NodeID = 1,
        RoleID
    }

    /// <summary>
    /// Enum to specify the different types of trigger events.
    /// </summary>
    public enum TriggerTypeEnum
    {
        /// <summary>
        /// Event is 2. There is no 0 member.
        /// </summary>
        Time = 1,
        Event
    }
}
