// Stand-in part of the Burn engine (see Burn.cs): one package of the bundle as the test lays it out.
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnEngine
{
    /// <summary>
    /// A bundle package: its detected state, where it is downloaded from and how its install ends.
    /// </summary>
    public class BurnPackage
    {
        /// <summary>
        /// A package found in the given state on the machine.
        /// </summary>
        public BurnPackage(string id, PackageState state)
        {
            this.Id = id;
            this.State = state;
        }

        /// <summary>
        /// The package id from the bundle's chain.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// What Detect reports; a successful Apply updates it.
        /// </summary>
        public PackageState State { get; set; }

        /// <summary>
        /// Set when the payload is not beside the bundle and must be downloaded from this URL.
        /// </summary>
        public string DownloadSource { get; set; }

        /// <summary>
        /// The Win32 code the package's install ends with (0 for success).
        /// </summary>
        public int ExitCode { get; set; }

        /// <summary>
        /// The installer's error text sent with a failing ExitCode.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
