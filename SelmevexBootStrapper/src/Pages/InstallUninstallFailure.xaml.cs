/*
 * Page code-behind for the install or uninstall failure screen. It allows Help and Exit, and
 * allows Back unless the launch action is Uninstall. On Back it clears the errors and returns to
 * the StandardOptions page. A hyperlink opens the installation log in Notepad.
 */
using System.Diagnostics;
using System.Windows;
using Selmevex.BootStrapper.ViewModel;

namespace Selmevex.BootStrapper.Pages
{
    public partial class InstallUninstallFailure : BasePage
    {
        public InstallUninstallFailure()
        {
            InitializeComponent();
        }

        public override bool CanExecuteCommand(CommandId commandId)
        {
            switch (commandId)
            {
                case CommandId.Help:
                case CommandId.Exit:
                    return true;

                case CommandId.Back:
                    return EngineViewModel.LaunchAction != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall;
            }
            return false;
        }

        public override bool ExecuteCommand(CommandId commandId)
        {
            if (commandId == CommandId.Back)
            {
                EngineViewModel.ResetErrors();
                EngineViewModel.CurrentPage = PageEnum.StandardOptions;

                return true;
            }

            return false;
        }

        private void NViewLogHyperLink_Click(object sender, RoutedEventArgs e)
        {
            // The path is wrapped in double quotes so that a log path containing spaces reaches
            // Notepad as one argument.
            Process.Start(@"notepad.exe", $@"""{EngineViewModel.InstallationLogFilePath}""");
        }
    }
}
