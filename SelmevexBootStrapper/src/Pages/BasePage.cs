/*
 * Base class for the installer's wizard pages. Each page binds to the shared
 * EngineViewModel.Current and raises property change notifications. On load it refreshes command
 * states and then runs its own hook. Subclasses override CanExecuteCommand and ExecuteCommand to
 * say which CommandId values they allow and handle, and override OnPageloaded to act when the page
 * is shown.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Selmevex.BootStrapper.ViewModel;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace Selmevex.BootStrapper.Pages
{
    public class BasePage : Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region Properties

        public PageEnum PageEnum { get; set; }

        public EngineViewModel EngineViewModel => EngineViewModel.Current;

        public MainWindow MainWindow => MainWindow.Current;

        #endregion

        public BasePage()
        {
            DataContext = EngineViewModel.Current;
            Loaded += PageLoaded;
        }

        private void PageLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Command states are refreshed first, so the page's enabled commands are current
            // before the subclass's OnPageloaded runs.
            InstallerCommand.UpdateCommandStates();
            OnPageloaded();
        }

        protected virtual void OnPageloaded()
        {
        }

        public virtual bool CanExecuteCommand(CommandId commandId)
        {
            return false;
        }

        public virtual bool ExecuteCommand(CommandId commandId)
        {
            return false;
        }
    }
}
