namespace efcCore.Data
{
    /// <summary>
    /// A file kept in a SecureDrawer, with the password it was stored under, if any.
    /// </summary>
    public class AldenoSecureDrawerFile : AldenoFile
    {
        public int SecureDrawerID { get; set; }
        public string Password { get; set; }
        public string PasswordHash { get; set; }
    }
}
