/*
 * WPF multi-value converter that joins exactly two string values with a space, so "A" and "B" give
 * "A B". Any other count, or a null or non-string value, gives null, and ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace J3Main.BaseClasses
{
    public class FullNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 2 || !(values[0] is string) || !(values[1] is string))
                return null;

            return string.Format("{0} {1}", values[0], values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
