/*
 * Base class supplying INotifyPropertyChanged: subclasses call RaisePropertyChanged with a name or
 * ready-made args, and subscribers get this instance as sender.
 */
using System.ComponentModel;
namespace DCRegen.Utility
{
    public abstract class PropertyChangeDetection : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The local copy keeps a handler removed after the null check from causing a null
            // call.
            PropertyChangedEventHandler propertyChangedEventHandler = PropertyChanged;
            if (propertyChangedEventHandler != null)
            {
                propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected virtual void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler propertyChangedEventHandler = PropertyChanged;
            if (propertyChangedEventHandler != null)
            {
                propertyChangedEventHandler(this, e);
            }
        }
    }
}
