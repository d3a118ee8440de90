using System.Windows;
using System.Windows.Controls;

namespace Flowchart
{
    /// <summary>
    /// Interaction logic for HelpTextWindow.xaml
    /// </summary>
    public partial class HelpTextWindow : Window
    {
        public HelpTextWindow()
        {
            // Loads the XAML content; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
