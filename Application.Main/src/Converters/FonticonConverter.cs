using System.Globalization;
using System.Net;
using System.Windows.Data;

namespace Application.Main.Converters
{
    /// <summary>
    /// Turns an icon code written as a character reference ("&amp;#xf04b;") into the glyph it names.
    /// </summary>
    public class FonticonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return WebUtility.HtmlDecode(value as string ?? "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
