using System;

namespace Selmevex.BootStrapper.ViewModel
{
    /// <summary>
    /// Page Numbers used to identify the UI pages.
    /// </summary>
    public enum PageEnum
    {
        /// <summary>
        /// Startup page index.
        /// </summary>
        Startup = 0,

        /// <summary>
        /// License agreement page index.
        /// </summary>
        LicenseAgreement,

        /// <summary>
        /// Standard options page Index.
        /// </summary>
        StandardOptions,

        /// <summary>
        /// Install/Uninstall progress UI Index.
        /// </summary>
        InstallUninstallProgress,

        /// <summary>
        /// Install/Uninstall success UI Index.
        /// </summary>
        InstallUninstallSuccess,

        /// <summary>
        /// Newer version already installed UI Index.
        /// </summary>
        NewerVersionAlreadyInstalled,

        /// <summary>
        /// Uninstall prompt Index.
        /// </summary>
        UninstallPrompt,

        /// <summary>
        /// Modify UI Index.
        /// </summary>
        Modify,

        /// <summary>
        /// Install/Uninstall failure UI Index.
        /// </summary>
        InstallUninstallFailure,

        /// <summary>
        /// OS check failure UI Index.
        /// </summary>
        InstallOSCheckFailure,

        /// <summary>
        /// Legacy install shield version installed UI Index.
        /// </summary>
        LegacyInstallShieldVersionInstalled
    }
}
