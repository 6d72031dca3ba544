// Stand-in for the commercial full-text engine, written for this project.
using System;

namespace dtSearch.Engine
{
    [Flags]
    public enum FieldFlags
    {
        dtsoFfSkipFilenameField = 1,
        dtsoFfSkipDocumentProperties = 2
    }

    public enum HyphenSettings
    {
        dtsoHyphenAsSpace = 1
    }

    public enum BinaryFilesSettings
    {
        dtsoFilterBinary = 1
    }

    [Flags]
    public enum TextFlags
    {
        dtsoTfRecognizeDates = 1
    }

    /// <summary>
    /// Indexing options; Save makes them the ones every later job uses.
    /// </summary>
    public class Options
    {
        internal static Options Saved = new Options();

        public FieldFlags FieldFlags { get; set; }
        public HyphenSettings Hyphens { get; set; }
        public BinaryFilesSettings BinaryFiles { get; set; }
        public int TitleSize { get; set; }
        public TextFlags TextFlags { get; set; }

        public void Save()
        {
            Saved = (Options)MemberwiseClone();
        }
    }
}
