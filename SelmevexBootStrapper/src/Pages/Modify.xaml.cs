/*
 * Page code-behind for the maintenance screen over an existing install. Uninstall and Repair each
 * set PlannedAction and move to another page that reads that choice. Help and Exit are also
 * enabled.
 */
using Selmevex.BootStrapper.ViewModel;

namespace Selmevex.BootStrapper.Pages
{
    public partial class Modify : BasePage
    {
        public Modify()
        {
            InitializeComponent();
        }

        public override bool CanExecuteCommand(CommandId commandId)
        {
            switch (commandId)
            {
                case CommandId.Help:
                case CommandId.Uninstall:
                case CommandId.Repair:
                case CommandId.Exit:
                    return true;
            }
            return false;
        }

        public override bool ExecuteCommand(CommandId commandId)
        {
            if (commandId == CommandId.Uninstall)
            {
                // Uninstall goes to the UninstallPrompt page first rather than starting at once.
                EngineViewModel.PlannedAction = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall;
                EngineViewModel.CurrentPage = PageEnum.UninstallPrompt;
                return true;
            }
            if (commandId == CommandId.Repair)
            {
                // Repair reuses StandardOptions, whose CanExecuteCommand enables Repair instead of
                // Install because PlannedAction is now Repair.
                EngineViewModel.PlannedAction = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Repair;
                EngineViewModel.CurrentPage = PageEnum.StandardOptions;
                return true;
            }

            return false;
        }
    }
}
