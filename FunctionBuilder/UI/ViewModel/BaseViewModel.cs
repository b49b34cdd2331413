/*
 * Gives view models change notification: NotifyFor raises PropertyChanged for the named property
 * and does nothing while no handler is attached.
 */
using System.ComponentModel;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyFor(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
