// Replacement for the Utils assembly's ImpObservableCollection, written from MachineBuilder's callers
// (Flowchart, NetworkModel): an ObservableCollection; the callers use only what that already has.
using System.Collections.ObjectModel;

namespace Utils
{
    public class ImpObservableCollection<T> : ObservableCollection<T>
    {
    }
}
