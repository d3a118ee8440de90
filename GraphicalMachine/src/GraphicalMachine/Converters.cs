/*
 * Four WPF value converters turn a bool into a display value: a red or green brush, a lock or
 * unlock caption, and a lock or unlock icon. The negated converter reuses the icon converter on
 * the inverted flag. Each Convert unboxes the value straight to bool, so a binding must supply a
 * non-null bool. Every ConvertBack returns null, so a two-way binding gets nothing back.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace GraphicalMachine
{
    public class BoolToBrushConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True maps to red and false to green. A null or non-bool value makes the unboxing
            // cast throw.
            if((bool)value == true)
                return Brushes.Red;
            else
                return Brushes.Green;
        }

        // Unused
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }

    public class BoolToStringConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if((bool)value == true)
                return "Unlock Machine";
            else
                return "Lock Machine";
        }

        // Unused
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }

    public class BoolToIconConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Every conversion builds a new BitmapImage from a pack URI into the named assembly's
            // Resources folder. True picks the lock icon and false the unlock icon.
            if((bool)value == true)
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/machineBuilder;component/Resources/lock-icon.png"));
            else
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/machineBuilder;component/Resources/unlock-icon.png"));
        }

        // Unused
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Negation of BoolToIconConverter, for the lock menu item: shows the icon of the state a click
    /// switches to.
    /// </summary>
    public class NegatedBoolToIconConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Inverts the flag and delegates, so true shows the unlock icon and false the lock
            // icon.
            return new BoolToIconConverter().Convert(!(bool)value, targetType, parameter, culture);
        }

        // Unused
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
