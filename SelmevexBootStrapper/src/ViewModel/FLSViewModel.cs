using System.IO;

namespace Selmevex.BootStrapper.ViewModel
{
    /// <summary>
    /// Defines data model between the Floating License Server installer UI and the installation engine.
    /// </summary>
    public class FLSViewModel : ProductViewModel
    {
        public override string Name
        {
            get { return "Selmevex Core Floating License Server"; }
        }

        /// <summary>
        /// The folder the licence manager uses in its RLM licence server mode.
        /// </summary>
        public override string LicenseSubFolder
        {
            get { return "FloatingLicenseServer"; }
        }

        public override bool IsCriticalPackage(string packageId)
        {
            // Prefix match and case-sensitive, as in the other editions.
            return packageId.StartsWith("CoreFloatingLicenseServer");
        }

        public override string LaunchExeFullPath
        {
            // The licence manager beside rlm.exe runs in its RLM licence server mode.
            get { return Path.Combine(this.EngineViewModel.RootInstallFolder, "LicenseManagementApp.exe"); }
        }
    }
}
