using System.Windows;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Interaction logic for FloatingLicenseConnectPage.xaml
    /// </summary>
    public partial class FloatingLicenseConnectPage : BasePage
    {
        /// <summary>
        /// Initializes a new instance of the FloatingLicenseConnectPage class.
        /// </summary>
        public FloatingLicenseConnectPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tests and saves the floating licence server's host and port, then shows the licence.
        /// </summary>
        private void ConnectToFloatingLicenseServer(object sender, RoutedEventArgs e)
        {
            // Read on the UI thread; the background task must not touch the TextBoxes.
            string lHost = NFloatingLicenseHostTextBox.Text;
            string lPort = NFloatingLicensePortTextBox.Text;
            ExecuteInBackGround(new BackgroundTaskData
            {
                BackgroundTask = () => LicensingTasks.ConfigureFloatingLicense(lHost, lPort, MachineLicenseInfo),
                UiSuccessTask = () => MainFrame.GoToPage(MainWindow.PostLicenseValidationPage)
            });
        }
    }
}
