using System.IO;

namespace efcCore.Classes
{
    /// <summary>
    /// A stored document file. Files are stored as they are; a file's metadata sits beside it in
    /// "&lt;file&gt;.ocr", the text that OCR read from it.
    /// </summary>
    public static class efcDocument
    {
        public static void DecryptForExport(string storedPath, string exportPath, bool overwrite)
        {
            File.Copy(storedPath, exportPath, overwrite);
        }

        public static EfcMeta GetEfcMeta(string storedPath)
        {
            return new EfcMeta { OcrText = File.ReadAllText(storedPath + ".ocr") };
        }
    }

    public class EfcMeta
    {
        public string OcrText { get; set; }
    }
}
