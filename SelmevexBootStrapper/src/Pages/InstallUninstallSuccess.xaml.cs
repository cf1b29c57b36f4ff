/*
 * Page code-behind for the success screen. On load it sets the launch-app preference to true. When
 * auto-progress is allowed during an uninstall or in passive mode, it exits the installer about
 * one second later. The launch-app checkbox toggles that preference, and only Help and Exit are
 * enabled.
 */
using Selmevex.BootStrapper.ViewModel;

namespace Selmevex.BootStrapper.Pages
{
    public partial class InstallUninstallSuccess : BasePage
    {
        public InstallUninstallSuccess()
        {
            InitializeComponent();
        }

        protected override void OnPageloaded()
        {
            EngineViewModel.LaunchAppAtEndUserPreference = true;

            if (EngineViewModel.CanAutoProgress())
            {
                if (EngineViewModel.LaunchAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall ||
                    EngineViewModel.IsPassiveMode)
                {
                    // The one-second wait runs on a thread-pool thread so the UI thread is not
                    // blocked, and Exit is then marshalled back through the page's Dispatcher so
                    // it executes on the UI thread.
                    System.Threading.ThreadPool.QueueUserWorkItem(x => {
                        System.Threading.Thread.Sleep(1000);
                        Dispatcher.BeginInvoke((System.Action)(() => {
                            InstallerCommand.Exit.Execute(this);
                        }));
                    });
                }
            }
        }

        public override bool CanExecuteCommand(CommandId commandId)
        {
            switch (commandId)
            {
                case CommandId.Help:
                case CommandId.Exit:
                    return true;
            }
            return false;
        }

        private void LaunchAppCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            EngineViewModel.LaunchAppAtEndUserPreference = true;
        }

        private void LaunchAppCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            EngineViewModel.LaunchAppAtEndUserPreference = false;
        }
    }
}
