/*
 * Maps a document ID to its temporary .fts file in the server-side document folder; for example,
 * ID 42 gives "<folder>/42.fts".
 */
using System.IO;


using dtSearch.Engine;
using efcCore.Data;
using efcCore.Ext;
using efcCore.Util;
using efcServerDataAccess;
using draleRio.Utils;
using efcCore.Settings;
using efcCore.Classes;

namespace valtaNor
{
    public class efcFtsItemHelper
    {
        public static string GetFtsItemFilePath(long docId)
        {
            var folderPath = DirectoryExt.GetServerSideDocFolder();
            return Path.Combine(folderPath, string.Format("{0}.fts", docId));   
        }
    }
}
