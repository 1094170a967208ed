/*
 * A one-way WPF converter that returns the negation of a bool. It rejects any target type other
 * than bool, and it never converts back.
 */
using System;
using System.Windows.Data;

namespace Obvivel.Gui.Converters
{
    public class BoolToOppositeBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(bool))
			{
				throw new InvalidOperationException("The target must be a boolean");
			}
            // Unboxing throws if the value is null or is not a bool.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
