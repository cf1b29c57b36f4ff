using System;
using System.Collections.Generic;
using System.IO;

namespace Selmevex.BootStrapper.ViewModel
{
    /// <summary>
    /// Defines what differs between the products the bootstrapper installs. EngineViewModel picks
    /// the product from the bundle name and sets EngineViewModel.
    /// </summary>
    public abstract class ProductViewModel
    {
        /// <summary>
        /// Processes (names without ".exe") that must not run during an install; every product's
        /// licence manager among them. Products add their own.
        /// </summary>
        protected List<string> mBlockingProcessNames = new List<string> { "LicenseManagementApp" };

        /// <summary>
        /// The engine view model that holds the bundle's variables and command line.
        /// </summary>
        public EngineViewModel EngineViewModel { get; set; }

        /// <summary>
        /// The product name shown to the user.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Whether the product installs the Selmevex Core libraries.
        /// </summary>
        public virtual bool InstallsLibraries
        {
            get { return false; }
        }

        /// <summary>
        /// The product's folder under the common licence folder, where the licence manager keeps
        /// its licence file; null when the product keeps no licence of its own.
        /// </summary>
        public virtual string LicenseSubFolder
        {
            get { return null; }
        }

        /// <summary>
        /// Whether the options page asks for the Core Daemon service account.
        /// </summary>
        public virtual bool NeedsCoreDaemonOptions
        {
            get { return false; }
        }

        /// <summary>
        /// Whether the options page asks for the MBEWorks user.
        /// </summary>
        public virtual bool NeedsMBEWorksOptions
        {
            get { return false; }
        }

        /// <summary>
        /// True when the product's licence folder holds a licence file, so an uninstall offers to
        /// deactivate the licence first.
        /// </summary>
        public bool NeedsToDeactivateLicense
        {
            get
            {
                return this.LicenseSubFolder != null && File.Exists(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Selmevex", "License", this.LicenseSubFolder, "selmevex.lic"));
            }
        }

        /// <summary>
        /// The upgrade code of the product's old InstallShield version; null when there was none.
        /// </summary>
        public virtual string LegacyUpgradeCode
        {
            get { return null; }
        }

        /// <summary>
        /// Whether the package is the product's main one, whose presence means the product is
        /// installed.
        /// </summary>
        public abstract bool IsCriticalPackage(string packageId);

        /// <summary>
        /// The name of what is launched at exit.
        /// </summary>
        public virtual string LaunchProductName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// The program launched after an install; null when there is none.
        /// </summary>
        public virtual string LaunchExeFullPath
        {
            get { return null; }
        }

        /// <summary>
        /// Processes that block an install while they run.
        /// </summary>
        public IEnumerable<string> BlockingProcessNames
        {
            get { return this.mBlockingProcessNames; }
        }

        /// <summary>
        /// Hands a newly chosen install folder to the installer through SelmevexInstallFolder.
        /// </summary>
        public void ChangeInstallationDirectory(string installationDirectory)
        {
            this.EngineViewModel.SetEngineVariableValue("SelmevexInstallFolder", installationDirectory);
        }

        /// <summary>
        /// Reads the options every product shares (licensecode, floatinglicenseserver,
        /// floatinglicenseport), which are handed to the product launched at exit. Products check
        /// their own options first; false rejects the command line.
        /// </summary>
        public virtual bool ParseCommandLineArgs()
        {
            this.ScanForSingleArgument("licensecode", argValue =>
            {
                this.EngineViewModel.CommandLineLicenseCode = argValue;
            });

            this.ScanForSingleArgument("floatinglicenseserver", argValue =>
            {
                this.EngineViewModel.CommandLineFloatingLicenseServer = argValue;
            });

            this.ScanForSingleArgument("floatinglicenseport", argValue =>
            {
                this.EngineViewModel.CommandLineFloatingLicensePort = argValue;
            });

            return true;
        }

        /// <summary>
        /// Looks for the argument "name=value" (or a bare "name", whose value is null), case
        /// insensitively, and hands the first one's value to argumentAction when that is given.
        /// Returns whether the argument is there.
        /// </summary>
        protected bool ScanForSingleArgument(string argumentName, Action<string> argumentAction)
        {
            foreach (string lArgument in this.EngineViewModel.CommandLineArgs)
            {
                string[] lParts = lArgument.Split(new[] { '=' }, 2);
                if (string.Equals(lParts[0], argumentName, StringComparison.OrdinalIgnoreCase))
                {
                    if (argumentAction != null)
                    {
                        argumentAction(lParts.Length > 1 ? lParts[1] : null);
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
