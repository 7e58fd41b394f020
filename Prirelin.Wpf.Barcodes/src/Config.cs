/*
 * Exposes settings read from Config.json beside the executable, using defaults when loading
 * returns null.
 */
using System.IO;
using Cores.Helpers;
using Prirelin.Wpf.Barcodes.ConfigModels;

namespace Prirelin.Wpf.Barcodes;

/// <summary>
/// 程序配置：Config.json（程序目录下），首次使用时读取一次。
/// </summary>
public static class Config
{
    /// <summary>
    /// Read once at first use, so later file edits need a restart.
    /// </summary>
    private static readonly ConfigFile _file = JsonHelper.Load<ConfigFile>(Path.Combine(AppContext.BaseDirectory, "Config.json")) ?? new ConfigFile();

    public static string AppTitle => _file.AppTitle;

    public static OnFinished OnFinished => _file.OnFinished;
}
