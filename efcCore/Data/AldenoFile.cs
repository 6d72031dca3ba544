namespace efcCore.Data
{
    /// <summary>
    /// A file of the server.
    /// </summary>
    public class AldenoFile
    {
        public long SizeInBytes { get; set; }
    }
}
