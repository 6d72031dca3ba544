// Stand-in for the commercial full-text engine, written for this project.
using System;

namespace dtSearch.Engine
{
    /// <summary>
    /// Documents handed to an IndexJob one at a time: GetNextDoc fills the Doc* properties; the
    /// job reads them and sets WasDocError/DocError before asking for the next one.
    /// </summary>
    public abstract class DataSource
    {
        public string DocName { get; set; }
        public string DocDisplayName { get; set; }
        public DateTime DocCreatedDate { get; set; }
        public DateTime DocModifiedDate { get; set; }
        public string DocText { get; set; }
        public string DocFields { get; set; }
        public bool DocIsFile { get; set; }
        public bool WasDocError { get; internal set; }
        public string DocError { get; internal set; }

        public abstract bool GetNextDoc();

        public abstract bool Rewind();
    }
}
