/*
 * One-way WPF converter that converts the bound value with Convert.ToInt32 and integer-divides it
 * by the parameter, which must be a boxed int. For example, 25 with parameter 2 gives 12, and an
 * unconvertible value gives 0.
 */
using System;
using System.Windows.Data;

namespace J3Main.BaseClasses
{
  public class DivideIntConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      int intValue = 0;
      try
      {
        intValue = System.Convert.ToInt32(value);
      }
      catch (Exception)
      {
        return 0;
      }

      return (intValue / (int)parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Make sure to throw an exception if this is not implemented
      throw new NotSupportedException();
    }
  }
}
