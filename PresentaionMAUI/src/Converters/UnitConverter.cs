/*
 * Formats a bound number as readable text through StringHelper.Long2Readable with SizeUnits.GB.
 * The conversion is one-way: ConvertBack throws NotSupportedException.
 */
using Common.Helpers;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace Presentaion.MAUI.Converters
{
    public class UnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // System.Convert.ToInt64 accepts any numeric type or numeric string, and turns null
            // into 0, before formatting.
            return StringHelper.Long2Readable(System.Convert.ToInt64(value), SizeUnits.GB);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
