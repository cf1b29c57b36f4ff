/*
 * Page code-behind for the progress screen shown while installing or uninstalling; only Help and
 * Cancel are enabled, and other commands such as Back and Exit report false.
 */
using System.Windows.Controls;
using Selmevex.BootStrapper.ViewModel;

namespace Selmevex.BootStrapper.Pages
{
    public partial class InstallUninstallProgress : BasePage
    {
        public InstallUninstallProgress()
        {
            InitializeComponent();
        }

        public override bool CanExecuteCommand(CommandId commandId)
        {
            switch (commandId)
            {
                case CommandId.Help:
                case CommandId.Cancel:
                    return true;
            }
            return false;
        }
    }
}
