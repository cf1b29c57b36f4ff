/*
 * Page code-behind for the first screen. When it loads, it starts engine detection through
 * InitiateDetection. Only Help and Cancel are enabled on this page.
 */
using Selmevex.BootStrapper.ViewModel;

namespace Selmevex.BootStrapper.Pages
{
    public partial class Startup : BasePage
    {
        public Startup()
        {
            InitializeComponent();
        }

        protected override void OnPageloaded()
        {
            EngineViewModel.InitiateDetection();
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
