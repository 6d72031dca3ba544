using System;
using System.IO;

namespace efcCore.Ext
{
    /// <summary>
    /// The server's folders. All of them live under one root: the environment variable
    /// EFC_DATA_DIR, else the folder "efcData" beside the program. Each folder is created on use.
    /// </summary>
    public static class DirectoryExt
    {
        public static string GetDataRoot()
        {
            return Ensure(Environment.GetEnvironmentVariable("EFC_DATA_DIR") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "efcData"));
        }

        public static string GetFtsIndexLocation()
        {
            return Ensure(Path.Combine(GetDataRoot(), "ftsindex"));
        }

        public static string GetServerSideDocFolder()
        {
            return Ensure(Path.Combine(GetDataRoot(), "docs"));
        }

        public static string GetWorkingTempLocation()
        {
            return Ensure(Path.Combine(GetDataRoot(), "temp"));
        }

        private static string Ensure(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
