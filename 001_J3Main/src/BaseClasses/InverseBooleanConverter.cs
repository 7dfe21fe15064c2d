/*
 * WPF value converter that negates a bound boolean, so true shows as false and false as true. It
 * works one way only, since ConvertBack throws, and Convert throws unless the target type is bool.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace J3Main.BaseClasses
{
    [ValueConversion(typeof(Boolean), typeof(Boolean))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            // A null or non-boolean value makes this cast throw.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
