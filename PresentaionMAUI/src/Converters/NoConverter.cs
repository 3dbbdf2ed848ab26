/*
 * Passes the bound value through unchanged in both directions, for bindings that take a converter
 * but need no conversion.
 */
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace Presentaion.MAUI.Converters
{
    public class NoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
