using System;

namespace efcCore.Install
{
    /// <summary>
    /// Where the server's parts are installed; the server is the running program's folder.
    /// </summary>
    public class EfcInstalls
    {
        private static EfcInstalls instance;

        public static EfcInstalls Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EfcInstalls { Server = new EfcInstall { InstallDir = AppDomain.CurrentDomain.BaseDirectory } };
                }
                return instance;
            }
        }

        public EfcInstall Server { get; private set; }
    }

    public class EfcInstall
    {
        public string InstallDir { get; set; }
    }
}
