/*
 * Checks for an application licence as soon as the landing page loads and routes the user from
 * there. The background step checks out a licence and sets the LicMgrGotLicense named event. It
 * then queues WcfServiceCallHelper.Check with a callback that, if invoked, throws
 * LicenseHasBeenDeactivated on the UI thread. Any exception from the checkout is captured instead
 * of propagated. Back on the UI thread, a found licence leads to the post-validation page;
 * otherwise the user goes to ChangeLicensePage and the captured exception is rethrown so its
 * message reaches the status bar.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Media;
using System.ServiceModel;
using LicenseManager;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Interaction logic for LandingPage.xaml
    /// </summary>
    public partial class LandingPage : BasePage
    {
        public LandingPage()
        {            
            InitializeComponent();
        }

        private void NLandingPage_Loaded(object sender, RoutedEventArgs e)
        {
            Exception caughtException = null;
            // Captured by both lambdas: the pool thread writes these, and the UI-thread success
            // step reads them after the dispatcher hop.
            bool validLicenseWasFound = false;
            var lTaskData = new BackgroundTaskData()
            {
                BackgroundTask = () =>
                {
                    try
                    {
                        using (Selmevex.Core.License.LicenseManager lLicenseManager = new Selmevex.Core.License.LicenseManager(MachineLicenseInfo))
                        {
                            lLicenseManager.TryCheckoutAppLicense(errorPopUp: true);
                            LicenseNamedEvent.LicMgrGotLicense.Set();
                            // Set only after TryCheckoutAppLicense returns, so a throwing checkout
                            // leaves this false and the named event unset.
                            validLicenseWasFound = true;

                            ThreadPool.QueueUserWorkItem(delegate
                            {
                                WcfServiceCallHelper.Check(() =>
                                {
                                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                                    {
                                        throw new Exception(LicenseMsg.LicenseHasBeenDeactivated);
                                    }));
                                },
                                Selmevex.Core.License.LicenseManager.A,
                                Selmevex.Core.License.LicenseManager.B,
                                Selmevex.Core.License.LicenseManager.E);

                            });
                        }
                        
                    }
                    catch (Exception exc)
                    {
                        caughtException = exc;
                    }
                },
                UiSuccessTask = () =>
                    {
                        // The landing page is removed from the back history once the next
                        // navigation completes, so Back cannot return to it.
                        MainFrame.ClearBackHistory = true;
                        if (validLicenseWasFound)
                        {
                            MainFrame.GoToPage(MainWindow.PostLicenseValidationPage);
                        }
                        else
                        {
                            MainFrame.GoToPage(new Uri("/ChangeLicensePage.xaml", UriKind.Relative));
                            if (caughtException != null)
                            {
                                // Rethrown after navigation has been started, so the user still
                                // lands on ChangeLicensePage and sees the error in the status bar.
                                throw caughtException;
                            }
                        }
                    }
            };
            ExecuteInBackGround(lTaskData);
        }
    }
}
