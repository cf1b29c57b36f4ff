using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Interaction logic for ActiveLicensePage.xaml
    /// </summary>
    public partial class ActiveLicensePage : BasePage
    {
        /// <summary>
        /// Initializes a new instance of the ActiveLicensePage class.
        /// </summary>
        public ActiveLicensePage()
        {
            InitializeComponent();

        }

        protected override void OnInitialized(EventArgs e)
        {
            if (Option.AutoQuit) // Closes the application by itself
            {
                // The timer is created on this page's Dispatcher, so the shutdown runs on the UI
                // thread about one second after initialization, once the page has had a chance to
                // show.
                DispatcherTimer timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, (a, b) =>
                {
                    Application.Current.Shutdown();
                }, Dispatcher);
                timer.Start();
            }


            // Base initialization runs after the timer is armed.
            base.OnInitialized(e);
        }
      


        #region UI event handlers

        /// <summary>
        /// The page has loaded.
        /// </summary>
        private void NActiveLicensePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Forces WPF to re-query CanExecute so command-bound buttons reflect state right after
            // loading.
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion
    }
}
