using System;
using System.Net;
using System.Windows.Controls;
using System.Windows.Data;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using MultihopConfigurationTool;

namespace MultihopConfigurationTool
{
	//user input validation goes here just like the rest of the wpf application

	//data validation in wpf





	/* IP ADDRESS VALIDATION RULES
	 */





	//validation method to and from the strings
	[ValueConversion(typeof(IPAddress), typeof(string))]
	class IPAddressToString : IValueConverter
	{
		/// <summary>
		/// A null value shows as 0.0.0.0. A non-null value must be an IPAddress, as any other type
		/// leaves ipInput null.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			IPAddress ipInput = value != null ? value as IPAddress : new IPAddress(0);
			return ipInput.ToString();

		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			IPAddress returnValue;//out error returns null
			// UnsetValue tells the binding that no value was produced, so the source keeps its
			// previous address.
			if (!IPAddress.TryParse((value as string), out returnValue)) return DependencyProperty.UnsetValue; //method failed to convert, invalid address.

			return returnValue;
		}
	}


	class IPConnectionValidation : ValidationRule
	{
		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			IPAddress sampleAddress = new IPAddress(0);//validation method
			// The value must be a string or null. Null and empty text are rejected before parsing.
			if (!string.IsNullOrEmpty((string)value)) if (IPAddress.TryParse((string)value, out sampleAddress)) return ValidationResult.ValidResult;
			return new ValidationResult(false, "Enter a valid IPv4 address");

		}
	}
}
