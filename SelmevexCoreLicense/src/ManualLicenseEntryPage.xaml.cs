using System;
using System.Windows;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Interaction logic for ManualLicenseEntryPage.xaml
    /// </summary>
    public partial class ManualLicenseEntryPage : BasePage
    {
        /// <summary>
        /// Initializes a new instance of the ManualLicenseEntryPage class.
        /// </summary>
        public ManualLicenseEntryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the hardware ids again, then shows the computer id and dongle message they give.
        /// </summary>
        private void DetectHardware(object sender, RoutedEventArgs e)
        {
            ExecuteInBackGround(new BackgroundTaskData
            {
                BackgroundTask = () => LicensingTasks.DetectHardware(MachineLicenseInfo),
                UiSuccessTask = () =>
                {
                    // The converter bindings have no path, so PropertyChanged does not reach them;
                    // setting the DataContext again re-evaluates them.
                    DataContext = null;
                    DataContext = this;
                }
            });
        }

        /// <summary>
        /// Writes the pasted text as the licence file, then checks it on the landing page.
        /// </summary>
        private void SaveLicense(object sender, RoutedEventArgs e)
        {
            MachineLicenseInfo.ProductFactory.WriteManualLicenseFile(NLicenseTextBox.Text);
            Option.LicenseSettingsChanged = true;
            MainFrame.GoToPage(new Uri("/LandingPage.xaml", UriKind.Relative));
        }
    }
}
