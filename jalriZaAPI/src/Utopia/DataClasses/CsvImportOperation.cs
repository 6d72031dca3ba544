using System;
using System.Data.OleDb;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace jalriZa.API.Utopia.DataClasses
{
    /// <summary>
    /// Settings for a bulk CSV import under one parent node; the fields are public fields, not
    /// properties, but serialize the same way.
    /// </summary>
    public class CsvImportOperation
    {
        [JsonProperty("parentId")]
        public Int64 ParentId;

        // Whether or not the file has an “extra” row, in addition to the header row, containing Profile Item descriptions
        [JsonProperty("ignoreTopRow")]
        public Boolean IgnoreTopRow;

        // ProfileId to be applied to new drawers
        [JsonProperty("profileId")]
        public Int32 ProfileId;

        /// <summary>
        /// Permission flags applied to what the import creates.
        /// </summary>
        [JsonProperty("importPermissions")]
        public ImportPermissions ImportPermissions;

        // CSV column containing Guest Email Addresses
        [JsonProperty("guestEmailCol")]
        public Int32 GuestEmailCol;

        // Map of Profile Item Ids to CSV column numbers
        [JsonProperty("profItemToHeaderMap")]
        public Dictionary<Int32, Int32> ProfItemToHeaderMap;

        // CSV File
        [JsonProperty("csvText")]
        public String CsvText;

        /// <summary>
        /// Role name used for the group the import works with.
        /// </summary>
        [JsonProperty("groupRoleName")]
        public String GroupRoleName;
    } // Class

    /// <summary>
    /// Flags for a CSV import; the short JSON keys differ from the field names, so renaming a field
    /// leaves the wire format unchanged.
    /// </summary>
    public class ImportPermissions
    {
        [JsonProperty("addDrawer")]
        public Boolean AddDrawer;

        [JsonProperty("applyToDrawer")]
        public Boolean ApplyToDrawer;

        [JsonProperty("read")]
        public Boolean Read;
        [JsonProperty("write")]
        public Boolean Write;
        /// <summary>
        /// JSON key is "del", not "delete".
        /// </summary>
        [JsonProperty("del")]
        public Boolean Delete;

        [JsonProperty("uploadNot")]
        public Boolean UploadNotification;
        [JsonProperty("downloadNot")]
        public Boolean DownloadNotification;
        [JsonProperty("delNot")]
        public Boolean DeleteNotification;

        [JsonProperty("overwrite")]
        public Boolean Overwrite;
    } // class

    /// <summary>
    /// One CSV import error, tied to the line it was found on.
    /// </summary>
    public class CsvErrors
    {
        [JsonProperty("errorLine")]
        public Int32 ErrorLine;

        [JsonProperty("message")]
        public String Message;

        /// <summary>
        /// No parameterless constructor, so deserializing this type needs the constructor
        /// parameters to match the JSON keys.
        /// </summary>
        public CsvErrors(Int32 line, String msg)
        {
            ErrorLine = line;
            Message = msg;
        } // constructor
    } // class
} // Namespace
