/*
 * Main window that hosts the MainFrame and exposes the machine licence singleton for binding. When
 * initialised it centres itself on Option.DesiredCenter if one was given.
 * PostLicenseValidationPage tells pages where to go once a licence is confirmed: the floating
 * server management page in licence server mode, and the active licence page otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MachineLicenseInfo MachineLicenseInfo { get; set; }

        public MainWindow()
        {
            MachineLicenseInfo = MachineLicenseInfo.Instance;
            DataContext = this;
            InitializeComponent();
        }
        protected override void OnInitialized(EventArgs e)
        {
            CenterWindowToMainApp();
            base.OnInitialized(e);
        }

        private void CenterWindowToMainApp()
        {
            if (Option.DesiredCenter.HasValue)
            {
                var lLeft = Option.DesiredCenter.Value.X - Width / 2;
                var lTop = Option.DesiredCenter.Value.Y - Height / 2;
                // The new position is kept only if both edges stay above zero. For example, a
                // centre of (300, 200) with an 800 by 600 window gives (-100, -100), so the
                // default placement stays.
                if (lLeft > 0 && lTop > 0)
                {
                    Left = lLeft;
                    Top = lTop;
                }
            }
        }

        public Uri PostLicenseValidationPage
        {
            get
            {
                if (MachineLicenseInfo.Instance.ProductFactory.ApplicationMode == ApplicationMode.RlmLicenseServer)
                {
                    return new Uri("/ManageFloatingLicenseServerPage.xaml", UriKind.Relative);
                }
                else
                {
                    return new Uri("/ActiveLicensePage.xaml", UriKind.Relative);
                }

            }
        }
        public MainFrame MainFrame
        {
            get
            {
                return this.NMainFrame;
            }
        }
    }

}
