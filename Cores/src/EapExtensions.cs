using System;

/// <summary>
/// 扩展方法。
/// </summary>
public static class EapExtensions
{

    /// <summary>
    /// 判断一个文本是不是空文本（<see cref="string.Empty"/> 或者空白文本）。
    /// </summary>
    public static bool IsEmpty(this string text)
    {
        return string.IsNullOrWhiteSpace(text);
    }

    /// <summary>
    /// 指示文本是否为产品条码的 “NG” 条码。
    /// </summary>
    public static bool IsNG(this string barcode)
    {
        // Null or empty is a missing barcode, not a failed read.
        if (string.IsNullOrEmpty(barcode))
        {
            return false;
        }
        // Matching ignores case, so "NoRead" and "NG" both count as failed reads.
        barcode = barcode.ToLower();
        return barcode == "ng" || barcode == "nr" || barcode == "noread" || barcode == "error";
    }
}
