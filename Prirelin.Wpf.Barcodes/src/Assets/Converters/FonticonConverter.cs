/*
 * Turns icon-font entity text such as "&#xE60A;" into the characters it names, for one-way display
 * binding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Prirelin.Wpf.Barcodes.Assets.Converters
{
    class FonticonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            // Null or empty input yields an empty string.
            if (value != null && !string.IsNullOrEmpty(value.ToString()))
            {
                // Input "&#xE60A;" splits into ["", "E60A"]; index 0 holds text before the first x
                // and is skipped, and each later piece becomes one character.
                string[] oldStrs = value.ToString().Replace("&#", "").Replace(";", "").Split('x');
                try
                {
                    for (int i = 1; i < oldStrs.Length; i++)
                    {
                        result += ((Char)(int.Parse(oldStrs[i], NumberStyles.HexNumber))).ToString();
                    }
                }
                catch (FormatException ex)
                {
                    // Any piece that is not hex, such as "&#xZZ;", replaces the whole output with
                    // the exception message text.
                    result = ex.Message;
                }
            }

            return result;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hands the value back unchanged; no reverse parsing is done.
            return value;
        }
    }
}
