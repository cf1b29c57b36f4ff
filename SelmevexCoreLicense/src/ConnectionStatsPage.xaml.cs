/*
 * Shows the log collected in InternetConnectionChecker.Results as one newline-joined string, built
 * fresh on each read of ConnectionResult, and scrolls the text box to its end on load so the
 * latest entries are visible.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Interaction logic for ConnectionStatsPage.xaml
    /// </summary>
    
    public partial class ConnectionStatsPage : BasePage
    {
        public ConnectionStatsPage()
        {
            InitializeComponent();
        }
        public string ConnectionResult
        {
            get
            {
                return string.Join("\n", InternetConnectionChecker.Results.ToArray());
            }
        }

        private void NConnectionStatsPage_Loaded(object sender, RoutedEventArgs e)
        {
            NConnectionTestBox.ScrollToEnd();
        }
    }
}
