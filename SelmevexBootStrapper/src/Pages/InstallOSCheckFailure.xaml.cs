/*
 * Page code-behind for the OS check failure screen, which allows only the Help and Exit commands;
 * every other CommandId falls through to false.
 */
using Selmevex.BootStrapper.ViewModel;

namespace Selmevex.BootStrapper.Pages
{
    public partial class InstallOSCheckFailure : BasePage
    {
        public InstallOSCheckFailure()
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
            }
            return false;
        }
    }
}
