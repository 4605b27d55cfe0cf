/*
 * Shows a list of strings as one comma-separated string for display, e.g. {"a","b"} becomes "a,
 * b". Null passes through unchanged, and ConvertBack is not supported.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace melsaTor.Converters
{
    [ValueConversion(typeof(IEnumerable<string>), typeof(string))]
    public class StringlistToStringConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return value;
            // A value that is not a string sequence throws InvalidCastException here.
            return String.Join(", ", (IEnumerable<string>)value);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
