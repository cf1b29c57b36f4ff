using System.ComponentModel;

namespace Selmevex.BootStrapper.ViewModel
{
    /// <summary>
    /// Base of the view models that WPF bindings watch.
    /// </summary>
    public class BasePropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells the bindings that the named property has changed.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
