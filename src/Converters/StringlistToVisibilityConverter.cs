/*
 * Shows or hides an element depending on whether a collection is empty. Any ICollection is
 * accepted, not only string lists. With no parameter, a non-empty collection is Visible. Any
 * parameter inverts this, so the element shows only when the collection is empty. ConvertBack
 * returns null, so the converter is meant for one-way bindings.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace melsaTor.Converters
{
    [ValueConversion(typeof(ICollection), typeof(Visibility))]
    public class StringlistToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // A null collection is passed through, and the binding then treats it as having no
            // Visibility.
            if (value == null) return value;

            if (value is ICollection && targetType == typeof(Visibility))
            {
                // Only whether a parameter is present matters, not its value. For example,
                // ConverterParameter=x turns this into a show-when-empty placeholder.
                if (parameter == null)
                {
                    if (((ICollection)value).Count > 0)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    if (((ICollection)value).Count == 0)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
            }
            else
                throw new ArgumentException("Invalid argument/return type. " +
                "Expected argument: string and return type: bool");
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
