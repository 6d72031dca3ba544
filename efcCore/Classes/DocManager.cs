using System.IO;
using efcCore.Data;
using efcServerDataAccess;

namespace efcCore.Classes
{
    public static class DocManager
    {
        /// <summary>
        /// The names from the cabinet down to the document's folder, joined by the directory
        /// separator; includeDoc adds the document's own name, excludeCabinet drops the cabinet's.
        /// </summary>
        public static string GetLogicalPath(long docID, bool includeDoc, bool excludeCabinet)
        {
            var doc = DocDAO.Instance.GetDoc(docID);
            var path = includeDoc ? doc.DisplayName : string.Empty;
            for (var parent = DocDAO.Instance.GetDoc(doc.ParentID); parent != null && parent.DocType != DocType.Root; parent = DocDAO.Instance.GetDoc(parent.ParentID))
            {
                path = Path.Combine(parent.DisplayName, path);
            }
            if (!excludeCabinet)
            {
                path = Path.Combine(CabinetDAO.Instance.GetCabinetName(doc.CabinetID) ?? string.Empty, path);
            }
            return path;
        }
    }
}
