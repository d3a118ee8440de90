// Part of the replacement for the NetworkModel assembly, written from MachineBuilder's callers: the
// change notification shared by its view models (the diagram binds their properties).
using System.ComponentModel;

namespace NetworkModel
{
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
