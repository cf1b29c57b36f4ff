/*
 * Shared base for the wizard's pages. Each page binds to itself and to the machine licence
 * singleton, and reaches the shell through the application's main window. ExecuteInBackGround
 * starts the progress animation and runs BackgroundTask on a thread-pool thread. It then returns
 * to the dispatcher to stop the animation and set the BackGroundTaskComplete named event, and runs
 * either FailureTask followed by a rethrow, or UiSuccessTask. Pages that use it must contain an
 * element named NProgressBar, and the main frame must hold the AnimateProgressBarStoryBoard
 * resource.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Selmevex.Core.License
{
    public class BasePage : Page, INotifyPropertyChanged
    {
        public MachineLicenseInfo MachineLicenseInfo { get; set; }

        public BasePage()
        {
            // Binding to the page itself lets the XAML reach MachineLicenseInfo and any page
            // property directly.
            this.DataContext = this;
            this.MachineLicenseInfo = Selmevex.Core.License.MachineLicenseInfo.Instance;
            
        } 
        protected void FirePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        protected MainFrame MainFrame
        {
            get
            {
                return MainWindow.MainFrame;
            }
        }
        protected MainWindow MainWindow
        {
            get
            {
                // Pages assume the application's main window is a MainWindow; the as cast yields
                // null otherwise.
                return System.Windows.Application.Current.MainWindow as MainWindow;             
            }

        }
      
        protected void UpdateErrorMessage(string newError)
        {
            this.MainFrame.UpdateErrorMessage(newError);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private Storyboard mAnimateProgressBarStoryBoard;
        protected void BeginProgressBarAnimation()
        {
            var lProgressBar = this.FindName("NProgressBar") as FrameworkElement;
            lProgressBar.Visibility = Visibility.Visible;
            mAnimateProgressBarStoryBoard = (Storyboard)this.MainFrame.FindResource("AnimateProgressBarStoryBoard");
            // Passing true makes the storyboard controllable, which is what lets
            // EndProgressBarAnimation later Stop it on the same element.
            mAnimateProgressBarStoryBoard.Begin(lProgressBar, true);
        }
        protected void EndProgressBarAnimation()
        {
            var lProgressBar = this.FindName("NProgressBar") as FrameworkElement;
            
            // Precondition: BeginProgressBarAnimation ran first on this page, since the storyboard
            // field is only filled there.
            mAnimateProgressBarStoryBoard.Stop(lProgressBar);
            lProgressBar.Visibility = Visibility.Hidden;

            mAnimateProgressBarStoryBoard = null;
            LicenseNamedEvent.BackGroundTaskComplete.Set();

        }
        protected class BackgroundTaskData
        {
            public Action BackgroundTask { get; set; }
            public Action UiSuccessTask { get; set; }
            public Action FailureTask { get; set; }
        };
        //Trapping and bundling exceptions properly 
        protected void ExecuteInBackGround(BackgroundTaskData taskData) 
        {

            BeginProgressBarAnimation();

            ThreadPool.QueueUserWorkItem(delegate
            {
                Exception thrownException = null;
                try
                {
                    taskData.BackgroundTask();                    
                }
                catch (Exception exc)
                {
                    thrownException = exc;
                }
                // The completion work is marshalled to the page's dispatcher, so the progress bar
                // is touched and any rethrow happens on the UI thread, where MainFrame's
                // unhandled-exception handler can show it in the status bar.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                {
                    EndProgressBarAnimation();
                    if (thrownException != null)
                    {
                        if (taskData.FailureTask != null)
                        {
                            taskData.FailureTask();
                        }
                        // FailureTask runs before the rethrow, so its cleanup happens even though
                        // UiSuccessTask is skipped.
                        throw thrownException;
                    }
                    // UiSuccessTask is required; unlike FailureTask it is not null-checked.
                    taskData.UiSuccessTask();
                        
                } ));
            });
        }
    }
}
