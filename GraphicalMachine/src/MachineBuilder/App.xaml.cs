using System.Windows;

namespace MachineBuilder
{
    public partial class App : Application
    {
    }
}
