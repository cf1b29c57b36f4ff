/*
 * Page code-behind shown when a newer version is already installed; it enables only Help and Exit
 * and leaves ExecuteCommand at the base default of false.
 */
using Selmevex.BootStrapper.ViewModel;

namespace Selmevex.BootStrapper.Pages
{
    public partial class NewerVersionAlreadyInstalled : BasePage
    {
        public NewerVersionAlreadyInstalled()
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
