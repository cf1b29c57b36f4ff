/*
 * Lets the user choose whether to deactivate the license during uninstall, storing the answer as 1
 * or 0 in the engine variable SelmevexDeactivateLicense. On load it starts the uninstall plan
 * directly when no deactivation is needed and auto progress is allowed.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using Selmevex.BootStrapper.ViewModel;
using System.Windows.Controls;

namespace Selmevex.BootStrapper.Pages
{
    /// <summary>
    /// Interaction logic for UninstallPrompt.xaml
    /// </summary>
    public partial class UninstallPrompt : BasePage
    {
        public UninstallPrompt()
        {
            InitializeComponent();
            // Default to 0 so that deactivation only happens if the user picks Yes.
            EngineViewModel.SetEngineVariableValue("SelmevexDeactivateLicense", 0L);
        }

        protected override void OnPageloaded()
        {
            // auto launch the next plan if the page does not need to be shown.
            if (!EngineViewModel.Product.NeedsToDeactivateLicense && EngineViewModel.CanAutoProgress())
                EngineViewModel.ExecutePlan(LaunchAction.Uninstall);
        }

        public override bool CanExecuteCommand(CommandId commandId)
        {
            // Only Help, Back and Next are enabled on this page, and every other command is
            // refused.
            switch (commandId)
            {
                case CommandId.Help:
                case CommandId.Back:
                case CommandId.Next:
                    return true;
                default:
                    return false;
            }
        }

        private void DeactivateYesButton_Click(object sender, RoutedEventArgs e)
        {
            // The value is passed as a long (1L), not an int.
            EngineViewModel.SetEngineVariableValue("SelmevexDeactivateLicense", 1L);
        }

        private void DeactivateNoButton_Click(object sender, RoutedEventArgs e)
        {
            EngineViewModel.SetEngineVariableValue("SelmevexDeactivateLicense", 0L);
        }
    }
}
