/*
 * Bundles a file's name, extension, length, stream and identifier for a download, with no JSON
 * mapping.
 */
using System;
using System.IO;

namespace jalriZa.API.Utopia.DataClasses
{
    public class DownloadResponse
    {
        public String FileName { get; set; }

        public String Extension { get; set; }

        public Int64 ContentLength { get; set; }

        public Stream FileStream { get; set; }

        public Guid FileIdentifier { get; set; }
    } // Class
} // Namespace
