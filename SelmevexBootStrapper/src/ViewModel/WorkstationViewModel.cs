using System.IO;

namespace Selmevex.BootStrapper.ViewModel
{
    /// <summary>
    /// Defines data model between the Workstation installer UI and the installation engine.
    /// </summary>
    public class WorkstationViewModel : ProductViewModel
    {
        public override string Name
        {
            get { return "Selmevex Core Workstation"; }
        }

        public override bool InstallsLibraries
        {
            get { return true; }
        }

        public override string LicenseSubFolder
        {
            get { return "Workstation"; }
        }

        public override bool NeedsCoreDaemonOptions
        {
            get { return false; }
        }

        public override string LegacyUpgradeCode
        {
            get { return "{2263AAD2-9377-428A-B62F-0DE99F95E120}"; }
        }

        /// <summary>
        /// Extends the base list of blocking processes rather than replacing it.
        /// </summary>
        public WorkstationViewModel() :
            base()
        {
            // Default set of process names we look for to make sure we're not running through the bootstrapper more than once.
            this.mBlockingProcessNames.Add("CoreIde");
            this.mBlockingProcessNames.Add("sldworks");
        }

        public override bool IsCriticalPackage(string packageId)
        {
            // Prefix match and case-sensitive, as in the server edition.
            return packageId.StartsWith("CoreWorkstation");
        }

        public override string LaunchProductName
        {
            get { return "Selmevex Core Workstation"; }
        }

        public override string LaunchExeFullPath
        {
            // Launch core ide since workstation can be used without mbeworks.
            get { return Path.Combine(this.EngineViewModel.RootInstallFolder, "CoreIde.exe"); }
        }
    }
}
