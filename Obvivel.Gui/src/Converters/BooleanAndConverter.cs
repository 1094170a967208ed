using System;
using System.Globalization;
using System.Windows.Data;

namespace Obvivel.Gui.Converters
{
    /// <summary>
    /// The result is always a boxed bool: true only when no value is false. Values that aren't
    /// bool, such as unset bindings, are skipped.
    /// </summary>
    public class BooleanAndConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (object value in values)
            {
                if (value is bool && !(bool)value)
                    return false;
            }
            return true;

        }

        /// <summary>
        /// Bind one way only. Any attempt to write back through this converter throws.
        /// </summary>
        public object[] ConvertBack(object value,
           Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("BooleanAndConverter is a OneWay converter.");
        }

        #endregion

    }
}
