/*
 * Builds sample view-model state for designers. Constants holds the simulated product name,
 * architecture flag, launch actions and starting page. FakeEngineViewModel copies these and fills
 * the remaining properties with fixed sample text and numbers. Its base constructor receives a
 * SelmevexBA from CreateFakeBA, which wraps a FakeEngine in the library's Engine class through
 * reflection and presets the WixBundleName variable from those constants.
 */
using System;
using Selmevex.BootStrapper.ViewModel;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Selmevex.BootStrapper.Design
{
    public static class Constants
    {
        public static string SIMUL_PRODUCT_NAME;
    public static bool SIMUL_64BIT;
        public static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction PlannedAction;
        public static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction LaunchAction;
        public static PageEnum CurrentMainPage;

        /// <summary>
        /// Each field is assigned in turn and only the last assignment counts, so the name ends as
        /// WorkstationBundleName and the page as InstallUninstallSuccess; reordering these lines
        /// picks what the designer shows.
        /// </summary>
        static Constants()
        {
            SIMUL_64BIT = true; SIMUL_PRODUCT_NAME = Resources.Strings.FLSBundleName;
            SIMUL_PRODUCT_NAME = Resources.Strings.WorkstationBundleName;
            CurrentMainPage = PageEnum.Startup;
            CurrentMainPage = PageEnum.LicenseAgreement;
            CurrentMainPage = PageEnum.InstallUninstallProgress;
            CurrentMainPage = PageEnum.NewerVersionAlreadyInstalled;
            CurrentMainPage = PageEnum.UninstallPrompt;
            CurrentMainPage = PageEnum.Modify;
            CurrentMainPage = PageEnum.StandardOptions;
            CurrentMainPage = PageEnum.InstallUninstallSuccess;

            PlannedAction = LaunchAction.Install;
            LaunchAction = LaunchAction.Install;
        }
    }

    public class FakeEngineViewModel : EngineViewModel
    {
        bool mNeedsToDeactivateLicense;
        public FakeEngineViewModel()
            : base(CreateFakeBA())
        {
            IsRebootRequired = true;
            mNeedsToDeactivateLicense = true;
            this.ExistingInstallVersion = new Version("4.1.2.8888");
            this.LastErrorCode = REBOOT_REQUIRED_CODE;
            // Overrides the previous line, leaving LastErrorCode at 88.
            this.LastErrorCode = 88;

            this.PlannedAction = Constants.PlannedAction;
            this.LaunchAction = Constants.LaunchAction;
            this.CurrentPage = Constants.CurrentMainPage;
            this.CurrentProgress = 30;
            this.CurrentFeedbackMessage = "Downloading Selmevex Core Third Party Libraries";
            this.MsiMessage = "Action 13:59:41: CostFinalize. Computing space requirements";
            this.LastErrorMessage = "Db password is invalid";
            this.InstallPrereqFailureMessage = "This product needs windows XP SP3 or later. Please run it on supported OSes";
        }

        public override bool CanAutoProgress()
        {
            return false;
        }

        public override bool NeedsApplicationLaunchAtExit
        {
            get
            {

                return true;
            }
        }


        public override bool NeedsToDeactivateLicense
        {
            get
            {
                return mNeedsToDeactivateLicense;
            }
        }

        public override bool NeedsMBEWorksOptions
        {
            get { return true; }
        }







        public static SelmevexBA CreateFakeBA()
        {
            SelmevexBA ba = new SelmevexBA();

            // The binding flags search only non-public instance constructors, and the single
            // FakeEngine argument selects the one taking an engine interface.
            Engine engine = System.Activator.CreateInstance(typeof(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                null,
                new object[] { new FakeEngine() },
                null) as Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine;

            string strCurrentBundleName = string.Format("{0}{1}{2}", Constants.SIMUL_PRODUCT_NAME, Constants.SIMUL_64BIT? " x64 " : " ", typeof(EngineViewModel).Assembly.GetName().Version);
            engine.StringVariables["WixBundleName"] = strCurrentBundleName;

            // Assigns the Engine property through reflection, giving the BA the wrapped FakeEngine
            // before the view model's base constructor receives it.
            ba.GetType().GetProperty("Engine").SetValue(ba, engine, null);

            return ba;
        }
    }
}
