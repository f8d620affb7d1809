using System.ComponentModel;

namespace WPFShared
{
    /// <summary>
    /// Base of the view models: notifies the views of changed properties
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no view subscribed, nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Empty unless a derived view model overrides it.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
