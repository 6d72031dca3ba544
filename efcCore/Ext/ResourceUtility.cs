/*
 * Looks message texts up in a fixed table of four keys; three of the texts are templates whose {0}
 * the caller fills with string.Format.
 */
using System.Collections.Generic;

namespace efcCore.Ext
{
    /// <summary>
    /// The server's message texts by key.
    /// </summary>
    public static class ResourceUtility
    {
        private static readonly Dictionary<string, string> resources = new Dictionary<string, string>
        {
            { "CouldNotDeleteOrOverwrite", "Could not delete or overwrite the file '{0}'." },
            { "CouldNotReadFile", "Could not read the file '{0}'." },
            { "ErrorAddingDocFields", "Error adding the fields of document {0}." },
            { "CouldNotLoadDoc", "Could not load the document." }
        };

        public static string RetrieveResource(string key)
        {
            // Indexing the dictionary throws KeyNotFoundException for a key not in the table; it
            // never returns null.
            return resources[key];
        }
    }
}
