/*
 * Page code-behind for the main options screen. The constructor reads the Selmevex Core Daemon
 * service's logon account from the registry to prefill the daemon user. The browse button and
 * password box write into EngineViewModel, and Install or Repair is enabled to match
 * PlannedAction. In passive mode the page parses command-line arguments and starts the install
 * itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Selmevex.BootStrapper.ViewModel;
using Microsoft.Win32;

namespace Selmevex.BootStrapper.Pages
{
    public partial class StandardOptions : BasePage
    {
        public StandardOptions()
        {
            InitializeComponent();

            var daemonUser = (string) Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Selmevex Core Daemon", "ObjectName", null);
            // A custom account is assumed only when ObjectName is present and is not LocalSystem;
            // a missing key or value yields null and leaves SetCoreDaemonUser false.
            EngineViewModel.SetCoreDaemonUser = !string.IsNullOrEmpty(daemonUser) && daemonUser != "LocalSystem";
            if (EngineViewModel.SetCoreDaemonUser)
            {
                EngineViewModel.SelmevexCoreDaemonUser = daemonUser;
            }
        }

        private void BrowseInstallDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowser = new FolderBrowserDialog();
            // The folder changes only when the dialog closes with OK; cancelling keeps the
            // previous value.
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                EngineViewModel.RootInstallFolder = folderBrowser.SelectedPath;
            }
        }

        public override bool CanExecuteCommand(CommandId commandId)
        {
            switch (commandId)
            {
                case CommandId.Install:
                    return EngineViewModel.PlannedAction == LaunchAction.Install;
                case CommandId.Repair:
                    return EngineViewModel.PlannedAction == LaunchAction.Repair;

                case CommandId.Help:
                case CommandId.Back:
                case CommandId.Cancel:
                    return true;

                default:
                    return false;
            }
        }

        protected override void OnPageloaded()
        {
            if (EngineViewModel.IsPassiveMode)
            {
                // Install runs only when ParseCommandLineArgs returns true; otherwise the page
                // simply stays shown.
                if(EngineViewModel.Product.ParseCommandLineArgs())
                    InstallerCommand.Install.Execute(this);
            }
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Only a non-empty password is copied, so clearing the box leaves the previously
            // stored password in place.
            if (PasswordBox.Password != null && PasswordBox.Password.Length > 0)
            {
                EngineViewModel.SelmevexCoreDaemonUserPassword = PasswordBox.Password;
            }
        }
    }
}
