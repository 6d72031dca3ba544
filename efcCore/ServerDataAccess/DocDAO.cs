/*
 * Maps rows of Docs to EfcDoc objects through EfcDatabase. Every document query starts from the
 * shared Columns text and hands each row to Read, so a column added to Columns must also be read
 * there at the matching index. GetDoc serves single lookups, such as the parent walk in
 * DocManager.GetLogicalPath.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using efcCore.Data;

namespace efcServerDataAccess
{
    /// <summary>
    /// Documents (table Docs) and their profile attributes (table DocProfileAttributes).
    /// </summary>
    public class DocDAO
    {
        /// <summary>
        /// Column positions here are the indexes Read uses, from DocID at 0 to HasOcrText at 11;
        /// the trailing space lets callers append a WHERE clause directly.
        /// </summary>
        private const string Columns = "SELECT DocID, CabinetID, ParentID, DocType, DisplayName, DocPath, DateCreated, DateModified, CreatedByUserID, ModifiedByUserID, ProfileID, HasOcrText FROM Docs ";

        public static DocDAO Instance { get; internal set; }

        /// <summary>
        /// The document, an EfcFile when it is a file; null when there is none.
        /// </summary>
        public EfcDoc GetDoc(long docID)
        {
            // FirstOrDefault gives null when no row has that DocID.
            return EfcDatabase.Query(Columns + "WHERE DocID = @p0", Read, docID).FirstOrDefault();
        }

        public EfcDocProfile GetDocProfileData(long docID)
        {
            // A document without attributes gets an empty list, not null.
            return new EfcDocProfile
            {
                Attributes = EfcDatabase.Query("SELECT AttributeID, Value FROM DocProfileAttributes WHERE DocID = @p0 ORDER BY AttributeID",
                    r => new EfcProfileAttribute { AttributeID = r.GetInt64(0), Value = r.IsDBNull(1) ? null : r.GetString(1) }, docID)
            };
        }

        public List<EfcDoc> GetAllDeletedDocs()
        {
            return EfcDatabase.Query(Columns + "WHERE IsDeleted = 1 ORDER BY DocID", Read);
        }

        /// <summary>
        /// The cabinet's documents of type topType and below, in DocID order, from the offset-th on,
        /// at most count of them.
        /// </summary>
        public List<EfcDoc> GetAllDocsByCabinet(long cabinetID, DocType topType, bool includeDeleted, long offset, long count)
        {
            // Placeholders follow argument order, so OFFSET is @p3 (offset) and LIMIT is @p4
            // (count). DocType >= topType keeps that type and every larger one, so Folder (1)
            // returns folders and files. A true includeDeleted makes the OR pass every row.
            // Example: offset 100 and count 50 give the 101st to 150th matches.
            return EfcDatabase.Query(Columns + "WHERE CabinetID = @p0 AND DocType >= @p1 AND (@p2 OR IsDeleted = 0) ORDER BY DocID LIMIT @p4 OFFSET @p3",
                Read, cabinetID, (int)topType, includeDeleted, offset, count);
        }

        private static EfcDoc Read(IDataRecord r)
        {
            // The type column is checked first so that file rows come back as EfcFile.
            var doc = (DocType)r.GetInt32(3) == DocType.File ? new EfcFile() : new EfcDoc();
            doc.DocID = r.GetInt64(0);
            doc.CabinetID = r.GetInt64(1);
            doc.ParentID = r.GetInt64(2);
            doc.DocType = (DocType)r.GetInt32(3);
            doc.DisplayName = r.GetString(4);
            // A NULL DocPath becomes null here, not an empty string.
            doc.DocPath = r.IsDBNull(5) ? null : r.GetString(5);
            // Dates are stored as text and parsed with the invariant culture, so the server's
            // locale does not change how they are read.
            doc.DateCreated = DateTime.Parse(r.GetString(6), CultureInfo.InvariantCulture);
            doc.DateModified = DateTime.Parse(r.GetString(7), CultureInfo.InvariantCulture);
            doc.CreatedByUserID = r.GetInt64(8);
            doc.ModifiedByUserID = r.GetInt64(9);
            doc.ProfileID = r.GetInt64(10);
            // HasOcrText is an integer column; any nonzero value reads as true.
            doc.HasOcrText = r.GetInt64(11) != 0;
            return doc;
        }
    }
}
