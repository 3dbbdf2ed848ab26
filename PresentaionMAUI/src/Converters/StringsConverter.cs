/*
 * Turns a bound string key into its localized text by looking it up in XSetting.Strings. The
 * conversion is one-way: writing back throws NotSupportedException.
 */
using Common;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace Presentaion.MAUI.Converters
{
    public class StringsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return XSetting.Strings[(string)value];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
