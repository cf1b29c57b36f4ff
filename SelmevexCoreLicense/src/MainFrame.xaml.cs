/*
 * Shell control holding the navigation frame and status bar that every page uses. Its constructor
 * hooks the application's DispatcherUnhandledException, so an exception reaching the UI thread is
 * shown as a flashing status-bar message. The inner exception's text is preferred, and the
 * exception is marked handled so the app keeps running. GoToPage, and the command handler
 * GoToPageExec, clear the message before navigating. A page can set ClearBackHistory before
 * navigating to drop one back entry once the new page is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Input;
using System.Windows.Threading;
namespace Selmevex.Core.License
{
    /// <summary>
    /// Interaction logic for MainFrame.xaml
    /// </summary>
    public partial class MainFrame : UserControl
    {
        public MainFrame()
        {
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(UnhandledException);
            DataContext = this;
            InitializeComponent();              
        }

        private void UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var lMessage = ((e.Exception.InnerException != null) ? e.Exception.InnerException.Message : e.Exception.Message);
            UpdateErrorMessage( lMessage);
            e.Handled = true;  //we just want to show the error in the status bar..we really  dont want to die           
        }

        private void GoToPageExec(object target, ExecutedRoutedEventArgs e)
        {
            UpdateErrorMessage(null); //clear error message
            // The command parameter is a relative page path such as /ChangeLicensePage.xaml.
            GoToPage(new Uri(e.Parameter.ToString(), UriKind.Relative));
        }
        public void GoToPage(Uri newPage)
        {
            UpdateErrorMessage(null); 
            this.NNavigationFrame.NavigationService.Navigate(newPage);
        }
        public void UpdateErrorMessage(string newError)
        {
            NStatusBarTextBlock.Text = newError;
            // Null or empty text only blanks the bar, without flashing it.
            if (!string.IsNullOrEmpty(newError))
            {
                Storyboard lFlashStatusBarStoryBoard = (Storyboard)FindResource("FlashStatusBarStoryBoard");
                BeginStoryboard(lFlashStatusBarStoryBoard);
            }
        }

        public bool ClearBackHistory {get; set;}

        
        private void NNavigationFrame_Navigated(object sender, NavigationEventArgs e)
        {
            var lNavigationService = NNavigationFrame.NavigationService;

            // One-shot flag: it removes at most one back entry, the page just left, and then
            // resets itself.
            if (ClearBackHistory)
            {
                if (lNavigationService.CanGoBack)
                {
                    lNavigationService.RemoveBackEntry();
                }
                ClearBackHistory = false;
            }
        }
    }
}
