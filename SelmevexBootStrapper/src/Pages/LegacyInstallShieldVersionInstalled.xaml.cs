/*
 * Page code-behind shown when a legacy product is detected. It allows Help, Uninstall and Exit. On
 * Uninstall it starts an elevated msiexec removal of the product identified by
 * LegacyInstalledProductCode, then exits this installer.
 */
using System.Diagnostics;
using Selmevex.BootStrapper.ViewModel;

namespace Selmevex.BootStrapper.Pages
{
    public partial class LegacyInstallShieldVersionInstalled : BasePage
    {
        public LegacyInstallShieldVersionInstalled()
        {
            InitializeComponent();
        }

        public override bool CanExecuteCommand(CommandId commandId)
        {
            switch (commandId)
            {
                case CommandId.Help:
                case CommandId.Uninstall:
                case CommandId.Exit:
                    return true;
            }
            return false;
        }

        public override bool ExecuteCommand(CommandId commandId)
        {
            if (commandId == CommandId.Uninstall)
            {
                // Triple braces emit one literal brace on each side of the interpolated value, so
                // a product code ABC gives /X{ABC}, msiexec's uninstall-by-product-code form.
                var uninstallProductArgs = $"/X{{{EngineViewModel.LegacyInstalledProductCode}}}";
                Process.Start(new ProcessStartInfo()
                {
                    FileName = "msiexec.exe",
                    Verb = "runas",
                    Arguments = uninstallProductArgs
                });
                // Exit is queued on the Dispatcher rather than run inline, so it happens after
                // this command has returned true.
                Dispatcher.BeginInvoke((System.Action) (() => { InstallerCommand.Exit.Execute(this); }));
                return true;
            }

            return false;
        }
    }
}
