using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Selmevex.BootStrapper.Pages;
using Selmevex.BootStrapper.ViewModel;

namespace Selmevex.BootStrapper
{
    /// <summary>
    /// The wizard's window: shows the page for EngineViewModel.CurrentPage and the command buttons,
    /// and handles the commands that neither the page nor EngineViewModel take.
    /// </summary>
    public partial class MainWindow : Window
    {
        private PageEnum mPreviousPage;

        /// <summary>
        /// The wizard's one window.
        /// </summary>
        public static MainWindow Current { get; private set; }

        /// <summary>
        /// The page shown now; null until the first one is shown.
        /// </summary>
        public BasePage ShownPage { get; private set; }

        /// <summary>
        /// Shows the page the engine view model is on and follows its changes.
        /// </summary>
        public MainWindow(EngineViewModel engineViewModel)
        {
            // Set first: the buttons ask their commands' states while the XAML loads.
            Current = this;
            InitializeComponent();
            this.DataContext = engineViewModel;
            engineViewModel.PropertyChanged += this.EngineViewModel_PropertyChanged;
            this.ShowPage(engineViewModel.CurrentPage);
        }

        private void EngineViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Burn's callbacks change the page on Burn's thread, so the page is switched on this
            // window's dispatcher.
            if (e.PropertyName == "CurrentPage")
            {
                PageEnum lPage = ((EngineViewModel)sender).CurrentPage;
                this.Dispatcher.BeginInvoke((Action)(() => this.ShowPage(lPage)));
            }
        }

        private void ShowPage(PageEnum page)
        {
            if (this.ShownPage != null)
            {
                this.mPreviousPage = this.ShownPage.PageEnum;
            }
            // Each PageEnum value names its page class in Pages/.
            BasePage lPage = (BasePage)Activator.CreateInstance(typeof(BasePage).Assembly.GetType(typeof(BasePage).Namespace + "." + page));
            lPage.PageEnum = page;
            this.ShownPage = lPage;
            this.PageFrame.Navigate(lPage);
        }

        /// <summary>
        /// Handles a command that neither the page nor EngineViewModel took: Accept moves on to the
        /// options, Next plans the uninstall, Back returns to the page before, Cancel stops the
        /// running work (or closes when nothing runs), Exit closes and launches the product.
        /// </summary>
        public void ExecuteCommand(CommandId commandId)
        {
            EngineViewModel lEngineViewModel = EngineViewModel.Current;
            switch (commandId)
            {
                case CommandId.Accept:
                    lEngineViewModel.CurrentPage = PageEnum.StandardOptions;
                    break;
                case CommandId.Next:
                    lEngineViewModel.ExecutePlan(LaunchAction.Uninstall);
                    break;
                case CommandId.Back:
                    lEngineViewModel.CurrentPage = this.mPreviousPage;
                    break;
                case CommandId.Cancel:
                    if (lEngineViewModel.IsBusy)
                    {
                        // Burn's next progress callback answers Cancel.
                        lEngineViewModel.Canceled = true;
                        InstallerCommand.UpdateCommandStates();
                    }
                    else
                    {
                        this.Close();
                    }
                    break;
                case CommandId.Exit:
                    this.Close();
                    lEngineViewModel.HandleApplicationLaunchOnExit();
                    break;
            }
        }
    }
}
