using System;
using System.Globalization;
using System.Windows.Data;
using NetworkModel;
using AvalonDock;

namespace SignalPatternEditor
{
    /// <summary>
    /// Values: the first state's name and the menu item's header (a NodeViewModel); true when the
    /// node is the first state.
    /// </summary>
    class InitStateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            NodeViewModel node = values[1] as NodeViewModel;
            return node != null && node.Name == values[0] as string;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Values: the output's name and the node's name; returns the program's label as its program
    /// window's title names it.
    /// </summary>
    class ProgramNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values[1] + " -> " + values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Whether a DockableContent in the given state is shown; None and Hidden are not, as in
    /// ProgramStateConverter.
    /// </summary>
    class AvalonDockStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DockableContentState state = (DockableContentState)value;
            return state != DockableContentState.None && state != DockableContentState.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
