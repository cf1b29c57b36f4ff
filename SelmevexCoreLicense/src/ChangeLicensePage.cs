using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Interaction logic for ChangeLicensePage.xaml
    /// </summary>
    public partial class ChangeLicensePage : BasePage
    {
        /// <summary>
        /// Initializes a new instance of the ChangeLicensePage class.
        /// </summary>
        public ChangeLicensePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Refreshes command-bound buttons when the page is shown, so their enabled state matches
        /// the current licence.
        /// </summary>
        private void NChangeLicensePage_Loaded(object sender, RoutedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Deactivates the licence through the licensing service, then checks the licence again on
        /// the landing page. A refusal shows in the status bar.
        /// </summary>
        private void DeactivateLicense(object sender, RoutedEventArgs e)
        {
            ExecuteInBackGround(new BackgroundTaskData
            {
                BackgroundTask = () => LicensingTasks.DeactivateLicense(MachineLicenseInfo),
                UiSuccessTask = () => MainFrame.GoToPage(new Uri("/LandingPage.xaml", UriKind.Relative))
            });
        }
    }
}
