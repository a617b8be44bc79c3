/*
 * Maps a boolean to a solid brush for WPF bindings: true is forest green and false fuchsia, but
 * with the string parameter "repeat", true is salmon and false transparent. Converting back always
 * returns false.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace MultihopConfigurationTool
{
	[ValueConversion(typeof(bool?), typeof(Brush))]
	class BoolToBrushConnLight : IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Color greenOrOpen = Colors.ForestGreen;
			Color redOrRepeat = Colors.Fuchsia;

			if (parameter != null && parameter is string && (parameter as string) == "repeat")
			{
				redOrRepeat = Colors.Transparent;
				greenOrOpen = Colors.Salmon;
			}

			// A null or non-bool value fails the unboxing cast here.
			if ((bool)value)
			{
				return new SolidColorBrush(greenOrOpen);
			}
			else
			{
				return new SolidColorBrush(redOrRepeat);
			}
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return false;
		}
	}
}
