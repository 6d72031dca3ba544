using System.IO;
using efcCore.Ext;

namespace efcCore.Commands
{
    public static class FileManager
    {
        /// <summary>
        /// The folder holding a cabinet's stored files: cabinets/&lt;CabinetID&gt; in the data root.
        /// </summary>
        public static string GetFileDataPath(long cabinetID)
        {
            var path = Path.Combine(DirectoryExt.GetDataRoot(), "cabinets", cabinetID.ToString());
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
