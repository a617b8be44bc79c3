/*
 * Maps a format code to the name of a number-parse style for binding: exactly "D" yields
 * "Integer", and any other value, such as "X", yields "HexNumber".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MultihopConfigurationTool
{
    [ValueConversion(typeof(string), typeof(string))]
    class FormatTypeToNumParseType : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            // The comparison is case-sensitive, so "d" yields "HexNumber".
            if (value.ToString() == "D")
                return "Integer";
            else
                return "HexNumber";
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return 0;
        }
        #endregion
    }
}
