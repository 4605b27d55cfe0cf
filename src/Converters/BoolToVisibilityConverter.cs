/*
 * Converts a bool to a Visibility for WPF bindings. True becomes Visible, and false becomes the
 * Visibility passed as the converter parameter, or Collapsed when there is none. ConvertBack
 * returns true only for Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace melsaTor.Converters
{
	[ValueConversion(typeof(bool), typeof(Visibility))]
	public class BoolToVisibilityConverter : IValueConverter
	{
		#region IValueConverter Members
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value is passed through instead of throwing.
			if (value == null) return value;

			if (value is bool && targetType == typeof(Visibility))
			{
				Boolean bValue = (Boolean)value;
				if (bValue == true)
					return Visibility.Visible;
				else
					if (parameter != null && parameter is Visibility)
					return parameter;
				else
					return Visibility.Collapsed;
			}
			else
				throw new ArgumentException("Invalid argument/return type. " +
				"Expected argument: bool and return type: Visibility");
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is Visibility && targetType == typeof(bool))
			{
				Visibility bValue = (Visibility)value;
				if (bValue == Visibility.Visible)
					return true;
				else
					return false;
			}
			else
				throw new ArgumentException("Invalid argument/return type. " +
				"Expected argument: Visibility and return type: bool");
		}
		#endregion
	}
}
