using System;
using System.Collections.Generic;

namespace efcCore.Data
{
    public enum DocType
    {
        Root = 0,
        Folder = 1,
        File = 2
    }

    /// <summary>
    /// A document of a cabinet: its root, a folder or a file (EfcFile).
    /// </summary>
    public class EfcDoc
    {
        public long DocID { get; set; }
        public long CabinetID { get; set; }
        public long ParentID { get; set; }
        public DocType DocType { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// The stored file's path under the cabinet's data folder; empty when there is no file.
        /// </summary>
        public string DocPath { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
        public long CreatedByUserID { get; set; }
        public long ModifiedByUserID { get; set; }
        public long ProfileID { get; set; }
        public bool HasOcrText { get; set; }
        public EfcDocProfile Profile { get; set; }
    }

    public class EfcFile : EfcDoc
    {
    }

    public class EfcDocProfile
    {
        public List<EfcProfileAttribute> Attributes { get; set; }
    }

    public class EfcProfileAttribute
    {
        public long AttributeID { get; set; }
        public string Value { get; set; }
    }
}
