/*
 * Page code-behind for the license agreement. It enables Accept, Help, Back and Cancel, handles
 * Back by returning to StandardOptions, and in passive mode accepts as soon as the page loads.
 */
using Selmevex.BootStrapper.ViewModel;

namespace Selmevex.BootStrapper.Pages
{
    public partial class LicenseAgreement : BasePage
    {
        public LicenseAgreement()
        {
            InitializeComponent();
        }

        public override bool ExecuteCommand(CommandId commandId)
        {
            switch (commandId)
            {
                case CommandId.Back:
                    EngineViewModel.CurrentPage = PageEnum.StandardOptions;
                    return true;
            }

            return false;
        }

        protected override void OnPageloaded()
        {
            // In passive mode the Accept command runs without user input, moving the wizard past
            // this page.
            if (EngineViewModel.IsPassiveMode)
            {
                InstallerCommand.Accept.Execute(this);
            }
        }

        public override bool CanExecuteCommand(CommandId commandId)
        {
            switch (commandId)
            {
                case CommandId.Accept:
                case CommandId.Help:
                case CommandId.Back:
                case CommandId.Cancel:
                    return true;
            }
            return false;
        }
    }
}
