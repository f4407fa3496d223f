/*
 * A base class that raises PropertyChanged with the name subclasses pass to OnPropertyChanged, for
 * any subscribed bindings.
 */
using System.ComponentModel;

namespace ZalvaNex.Controls.Primitives
{
    public class NotifyPropertyChangedObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
