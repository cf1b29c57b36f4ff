using System;
using System.Windows;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Interaction logic for EnterActivationCodePage.xaml
    /// </summary>
    public partial class EnterActivationCodePage : BasePage
    {
        /// <summary>
        /// Initializes a new instance of the EnterActivationCodePage class.
        /// </summary>
        public EnterActivationCodePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Activates the entered code through the licensing service, then shows the licence.
        /// </summary>
        private void Activate(object sender, RoutedEventArgs e)
        {
            // Read on the UI thread; the background task must not touch the TextBox.
            string lActivationCode = NActivationCodeTextBox.Text;
            ExecuteInBackGround(new BackgroundTaskData
            {
                BackgroundTask = () => LicensingTasks.ActivateLicenseCode(lActivationCode, MachineLicenseInfo),
                UiSuccessTask = () => MainFrame.GoToPage(MainWindow.PostLicenseValidationPage)
            });
        }

        /// <summary>
        /// Runs the connection test, then shows its results.
        /// </summary>
        private void TestConnection(object sender, RoutedEventArgs e)
        {
            ExecuteInBackGround(new BackgroundTaskData
            {
                BackgroundTask = () => new InternetConnectionChecker().CheckConnectivity(),
                UiSuccessTask = () => MainFrame.GoToPage(new Uri("/ConnectionStatsPage.xaml", UriKind.Relative))
            });
        }
    }
}
