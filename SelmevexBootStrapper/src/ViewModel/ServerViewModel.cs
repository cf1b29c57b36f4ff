using System.IO;

namespace Selmevex.BootStrapper.ViewModel
{
    /// <summary>
    /// Defines data model between the Server installer UI and the installation engine.
    /// </summary>
    public class ServerViewModel : ProductViewModel
    {
        public override string Name
        {
            get { return "Selmevex Core Server"; }
        }

        public override bool InstallsLibraries
        {
            get { return true; }
        }

        public override string LicenseSubFolder
        {
            get { return "Server"; }
        }

        public override bool NeedsCoreDaemonOptions
        {
            // Daemon options and MBEWorks options are mutually exclusive; setting SldworksClassId
            // hides the daemon options.
            get
            {
                // Don't show daemon options if sldworks class id is set!!!
                return (!this.NeedsMBEWorksOptions);
            }
        }

        public override bool NeedsMBEWorksOptions
        {
            get
            {
                // A blank or whitespace-only class id counts as unset.
                return !string.IsNullOrWhiteSpace(this.EngineViewModel.GetEngineVariableValue<string>("SldworksClassId"));
            }
        }

        public override bool ParseCommandLineArgs()
        {
            // Each scan runs before any validation, so view-model values are assigned even when
            // the method later returns false.
            bool daemonUserExists = this.ScanForSingleArgument("daemonuser", argValue =>
            {
                this.EngineViewModel.SelmevexCoreDaemonUser = argValue;
                this.EngineViewModel.SetCoreDaemonUser = true;
            });

            bool daemonPasswordExists = this.ScanForSingleArgument("daemonpassword", argValue =>
            {
                this.EngineViewModel.SelmevexCoreDaemonUserPassword = argValue;
            });

            bool mbeWorksUserExists = this.ScanForSingleArgument("mbeworksuser", argValue =>
            {
                this.EngineViewModel.SldworksUserName = argValue;
            });

            this.ScanForSingleArgument("dbserver", argValue =>
            {
                this.EngineViewModel.DbServer = argValue;
            });

            this.ScanForSingleArgument("dbname", argValue =>
            {
                this.EngineViewModel.DbName = argValue;
            });

            // A bare flag with no value; only its presence matters.
            this.EngineViewModel.UseWindowsAuth = this.ScanForSingleArgument("/usewindowsauthentication", null);

            bool appDbUserExists = this.ScanForSingleArgument("appdbuser", argValue =>
            {
                this.EngineViewModel.AppUser = argValue;
            });

            bool appDbPasswordExists = this.ScanForSingleArgument("appdbpassword", argValue =>
            {
                this.EngineViewModel.AppPassword = argValue;
            });

            bool adminDbUserExists = this.ScanForSingleArgument("admindbuser", argValue =>
            {
                this.EngineViewModel.AdminUser = argValue;
            });

            bool adminDbPasswordExists = this.ScanForSingleArgument("admindbpassword", argValue =>
            {
                this.EngineViewModel.AdminPassword = argValue;
            });

            // A daemon user and an MBEWorks user cannot both be given.
            if (daemonUserExists && mbeWorksUserExists)
            {
                // Cannot supply both daemon and mbeworks user.
                return false;
            }

            // Credential pairs are all-or-nothing: a user without its password, or the reverse,
            // rejects the command line.
            if (daemonUserExists != daemonPasswordExists)
            {
                // Must supply the daemon username and password at the same time.
                return false;
            }

            if (appDbUserExists != appDbPasswordExists)
            {
                // Must supply the app database username and password at the same time.
                return false;
            }

            if (adminDbUserExists != adminDbPasswordExists)
            {
                // Must supply the admin database username and password at the same time.
                return false;
            }

            // Only after the edition-specific checks pass do the shared options get parsed.
            return base.ParseCommandLineArgs();
        }

        public override string LegacyUpgradeCode
        {
            get { return "{304901B3-DF5E-46BA-A489-6513E51E0CD9}"; }
        }

        public override bool IsCriticalPackage(string packageId)
        {
            // Prefix match and case-sensitive, so "CoreServerDb" counts as critical but
            // "coreserver" does not.
            return packageId.StartsWith("CoreServer");
        }

        public override string LaunchExeFullPath
        {
            // The server should offer to launch the license management app.  This will ensure the correct version of har-ware 
            // key software is running prior to licensing the CADT.
            get { return Path.Combine(this.EngineViewModel.RootInstallFolder, @"CadTransformerWebInterface\bin\LicenseManagementApp.exe"); }
        }
    }
}
