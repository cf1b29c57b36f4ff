using System;
using System.Windows.Input;
using Selmevex.BootStrapper.Pages;
using Selmevex.BootStrapper.ViewModel;

namespace Selmevex.BootStrapper
{
    /// <summary>
    /// The wizard's commands, one per CommandId. A command can run when both the shown page and
    /// EngineViewModel allow it; it goes to the page first, then to EngineViewModel, then to
    /// MainWindow.
    /// </summary>
    public class InstallerCommand : ICommand
    {
        /// <summary>
        /// Accept command.
        /// </summary>
        public static readonly InstallerCommand Accept = new InstallerCommand(CommandId.Accept);

        /// <summary>
        /// Help command.
        /// </summary>
        public static readonly InstallerCommand Help = new InstallerCommand(CommandId.Help);

        /// <summary>
        /// Back command.
        /// </summary>
        public static readonly InstallerCommand Back = new InstallerCommand(CommandId.Back);

        /// <summary>
        /// Install command.
        /// </summary>
        public static readonly InstallerCommand Install = new InstallerCommand(CommandId.Install);

        /// <summary>
        /// Repair command.
        /// </summary>
        public static readonly InstallerCommand Repair = new InstallerCommand(CommandId.Repair);

        /// <summary>
        /// Uninstall command.
        /// </summary>
        public static readonly InstallerCommand Uninstall = new InstallerCommand(CommandId.Uninstall);

        /// <summary>
        /// Cancel command.
        /// </summary>
        public static readonly InstallerCommand Cancel = new InstallerCommand(CommandId.Cancel);

        /// <summary>
        /// Exit command.
        /// </summary>
        public static readonly InstallerCommand Exit = new InstallerCommand(CommandId.Exit);

        /// <summary>
        /// Next command.
        /// </summary>
        public static readonly InstallerCommand Next = new InstallerCommand(CommandId.Next);

        private readonly CommandId mCommandId;

        private InstallerCommand(CommandId commandId)
        {
            this.mCommandId = commandId;
        }

        /// <summary>
        /// Raised through WPF's CommandManager when the command states may have changed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Makes the buttons ask their commands' states again (on the UI thread).
        /// </summary>
        public static void UpdateCommandStates()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Whether the shown page and EngineViewModel both allow the command.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            BasePage lPage = MainWindow.Current.ShownPage;
            return lPage != null && lPage.CanExecuteCommand(this.mCommandId) && EngineViewModel.Current.CanExecuteCommand(this.mCommandId);
        }

        /// <summary>
        /// Runs the command on the shown page, else in EngineViewModel, else in MainWindow.
        /// </summary>
        public void Execute(object parameter)
        {
            if (!MainWindow.Current.ShownPage.ExecuteCommand(this.mCommandId) && !EngineViewModel.Current.ExecuteCommand(this.mCommandId))
            {
                MainWindow.Current.ExecuteCommand(this.mCommandId);
            }
        }
    }
}
