/*
 * A WPF converter that hides an element when its bound value is true and shows it when the value
 * is false.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Obvivel.Gui.Converters
{
    public class BooleanToOppositeVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws if the value is null or is not a bool.
            if ((bool)value)
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Collapsed converts back to true, so both Hidden and Visible give false.
            if ((Visibility)value == Visibility.Collapsed)
                return true;
            else
            return false;
        }

        #endregion

    }
}
