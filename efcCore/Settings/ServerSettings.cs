/*
 * Reads the server's settings from SQLite through EfcDatabase. The lazily created singleton holds
 * no other state, so each property getter runs its own query and parses the text it gets.
 */
using efcServerDataAccess;

namespace efcCore.Settings
{
    /// <summary>
    /// The server's settings, rows of table ServerSettings (Name, Value), read on every access so
    /// that a change in the database takes effect at once. Flags are "1" or "0".
    /// </summary>
    public class ServerSettings
    {
        private static ServerSettings instance;

        public static ServerSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ServerSettings();
                }
                return instance;
            }
        }

        public int FullTextJobSize
        {
            // int.Parse throws ArgumentNullException when the row is missing and FormatException
            // when the text is not a whole number; the hour settings below behave the same way.
            get { return int.Parse(Get("FullTextJobSize")); }
        }

        public bool FullTextIndexingEnabled
        {
            // A missing row yields null, which is not equal to "1" and so reads as false, as does
            // any text other than "1".
            get { return Get("FullTextIndexingEnabled") == "1"; }
        }

        public bool FullTextAlwaysOn
        {
            get { return Get("FullTextAlwaysOn") == "1"; }
        }

        public int FullTextStartHour
        {
            get { return int.Parse(Get("FullTextStartHour")); }
        }

        public int FullTextEndHour
        {
            get { return int.Parse(Get("FullTextEndHour")); }
        }

        public bool FullTextReindexRequired
        {
            get { return Get("FullTextReindexRequired") == "1"; }
            // Writes "1" or "0"; INSERT OR REPLACE adds the row when it is missing.
            set { EfcDatabase.Execute("INSERT OR REPLACE INTO ServerSettings (Name, Value) VALUES ('FullTextReindexRequired', @p0)", value ? "1" : "0"); }
        }

        private static string Get(string name)
        {
            // The cast gives null for a missing row but throws InvalidCastException when Value is
            // NULL, because Scalar then returns DBNull.Value.
            return (string)EfcDatabase.Scalar("SELECT Value FROM ServerSettings WHERE Name = @p0", name);
        }
    }
}
