using System.IO;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Where the RLM floating licence server's program, log and service are.
    /// </summary>
    public static class RLMHelper
    {
        /// <summary>
        /// rlm.exe beside the licence manager, as App.GuessApplicationMode expects.
        /// </summary>
        public static string MainExePath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(RLMHelper).Assembly.Location), "rlm.exe"); }
        }

        /// <summary>
        /// The server's log, in its licence folder.
        /// </summary>
        public static string LogPath
        {
            get { return Path.Combine(MachineLicenseInfo.Instance.ProductFactory.LicenseFolderPath, "rlm.log"); }
        }

        /// <summary>
        /// The Windows service name of the server.
        /// </summary>
        public static string ServiceName
        {
            get { return "SelmevexRlmServer"; }
        }
    }
}
