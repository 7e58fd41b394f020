// Stand-in for Apewer's extension methods, written from the callers in Prirelin.Wpf.Barcodes, Cores, Application and MesKeeper. They sit in
// the global namespace because those files call them without importing Apewer. IsEmpty(string) is not
// here: it is Cores' EapExtensions.IsEmpty.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Apewer;

public static class Extensions
{

    #region Text

    public static bool NotEmpty(this string text) => !string.IsNullOrEmpty(text);

    public static string Lower(this string text) => text?.ToLowerInvariant();

    public static string Upper(this string text) => text?.ToUpperInvariant();

    /// <summary>The number in the text; 0 when empty or invalid.</summary>
    public static int Int32(this string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return 0;
        if (int.TryParse(text.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var value)) return value;
        if (double.TryParse(text.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number) && number >= int.MinValue && number <= int.MaxValue) return (int)number;
        return 0;
    }

    /// <summary>True for "true", "yes", "y" and non-zero numbers (any case); false otherwise.</summary>
    public static bool Boolean(this string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        var lower = text.Trim().ToLowerInvariant();
        if (lower == "true" || lower == "yes" || lower == "y") return true;
        return double.TryParse(lower, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number) && number != 0;
    }

    public static byte[] Bytes(this string text, Encoding encoding = null) => TextUtility.Bytes(text, encoding);

    /// <summary>Removes the leading and trailing white space and the invisible control characters.</summary>
    public static string ToTrim(this string text)
    {
        if (text == null) return "";
        return new string(text.Where(c => !char.IsControl(c) && c != '\uFEFF' && c != '\u200B').ToArray()).Trim();
    }

    public static string Left(this string text, int length)
    {
        if (text == null || length < 1) return "";
        return text.Length <= length ? text : text.Substring(0, length);
    }

    /// <summary>Keeps only letters, digits, '-', '_' and '.', with no leading '.', so the key is safe as a file name.</summary>
    public static string SafeKey(this string text)
    {
        if (text == null) return "";
        return new string(text.Where(c => (c < 128 && char.IsLetterOrDigit(c)) || c == '-' || c == '_' || c == '.').ToArray()).TrimStart('.');
    }

    public static byte[] FromHex(this string hex) => BytesUtility.FromHex(hex);

    public static string EncodeUrl(this string text) => text == null ? "" : Uri.EscapeDataString(text);

    #endregion

    #region Bytes

    public static string Text(this byte[] bytes, Encoding encoding = null) => TextUtility.Text(bytes, encoding);

    /// <summary>Bytes as upper-case two-digit hex, e.g. "01 AB".</summary>
    public static string ToX2(this byte[] bytes, string separator = "") => BytesUtility.ToX2(bytes, separator, true);

    #endregion

    #region Sequences

    public static bool IsEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

    public static bool NotEmpty<T>(this IEnumerable<T> items) => items != null && items.Any();

    public static T[] FindAll<T>(this T[] items, Predicate<T> match) => items == null ? new T[0] : Array.FindAll(items, match);

    public static T Find<T>(this T[] items, Predicate<T> match) => items == null ? default : Array.Find(items, match);

    public static TOut[] Map<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> selector) => items == null ? new TOut[0] : items.Select(selector).ToArray();

    /// <summary>The first item; the default value for a null or empty array.</summary>
    public static T First<T>(this T[] items) => items == null || items.Length < 1 ? default : items[0];

    public static bool Contains<T>(this T[] items, T item) => items != null && Array.IndexOf(items, item) >= 0;

    public static void Add<T>(this List<T> list, params T[] items)
    {
        if (list != null && items != null) list.AddRange(items);
    }

    #endregion

    #region Time

    /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
    public static long Stamp(this DateTime time)
    {
        var utc = time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Local).ToUniversalTime() : time.ToUniversalTime();
        return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
    }

    /// <summary>Readable time, e.g. "2024-01-02 03:04:05.678", with the parts chosen by the arguments.</summary>
    public static string Lucid(this DateTime time, bool date = true, bool clock = true, bool seconds = true, bool milliseconds = true)
    {
        var format = new List<string>();
        if (date) format.Add("yyyy-MM-dd");
        if (clock) format.Add(seconds ? (milliseconds ? "HH:mm:ss.fff" : "HH:mm:ss") : "HH:mm");
        return time.ToString(string.Join(" ", format), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Compact sortable time, e.g. "20240102030405678", with the parts chosen by the arguments.</summary>
    public static string Compact(this DateTime time, bool date = true, bool clock = true, bool seconds = true, bool milliseconds = true)
    {
        var format = "";
        if (date) format += "yyyyMMdd";
        if (clock) format += seconds ? (milliseconds ? "HHmmssfff" : "HHmmss") : "HHmm";
        return time.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
    }

    #endregion

    #region Others

    /// <summary>Exception message with the type name, e.g. "IOException: ...".</summary>
    public static string Message(this Exception ex) => ex == null ? "" : ex.GetType().Name + ": " + ex.Message;

    public static Json ToJson(this IPEndPoint endPoint)
    {
        var json = Json.NewObject();
        if (endPoint == null) return json;
        json.SetProperty("address", endPoint.Address.ToString());
        json.SetProperty("port", endPoint.Port);
        return json;
    }

    public static void UseFile(this Logger logger)
    {
        if (logger != null) logger.UseFile = true;
    }

    #endregion

}
