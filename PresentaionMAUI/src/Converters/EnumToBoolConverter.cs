/*
 * Binds an enum value to a set of toggles, one toggle per member. Convert compares the value's
 * name with the parameter's text. For example, a value Sort.Name with parameter "Name" gives true.
 */
using System;
using Microsoft.Maui.Controls;
using System.Globalization;

namespace Presentaion.MAUI.Converters
{

    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && parameter != null)
            {
                return value.ToString().Equals(parameter.ToString());
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && parameter != null && (bool)value)
            {
                return Enum.Parse(targetType, parameter.ToString());
            }
            // A false or null value returns Binding.DoNothing, so clearing one toggle leaves the
            // bound enum unchanged.
            return Binding.DoNothing;
        }
    }
}
