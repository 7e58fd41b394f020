/*
 * Loads process-wide settings and saves and loads a last barcode/VID pair. The static constructor
 * runs before any member is first used: it turns on file logging, reads Config.json, fills the
 * flow-line properties and logs each value, so LoadPreviousVid always sees the loaded
 * FlowLineReservePreviousVid flag. ProjectName and AllowBarcodeNG are not cached, so each access
 * reads Project.txt again. SavePreviousVid and LoadPreviousVid share PreviousVid.json beside the
 * executing assembly.
 */
using System.IO;
using System.Reflection;
using System.Text;
using Apewer;

/// <summary>
/// 配置。
/// </summary>
public static class EapConfig
{
    static EapConfig()
    {
        Logger.Default.UseFile = true;
        Logger.Default.FileReserved = 14;
        // Config.json is found from RuntimeUtility.ApplicationPath, while Project.txt and
        // PreviousVid.json are found from the executing assembly's directory.
        string jsonConfigFilePath = StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, "Config.json");
        var jsonText = StorageUtility.ReadFile(jsonConfigFilePath).Text();
        var json = Json.From(jsonText);
        // When the parsed result converts to false, no setter runs and every flow-line property
        // keeps its default of zero or false.
        if (json)
        {
            FlowLineReadFunc = json["flowLineReadFunc"].Int32();
            FlowLineWriteFunc = json["flowLineWriteFunc"].Int32();
            FlowLineReviewFunc = json["flowLineReviewFunc"].Int32();
            FlowLineIgnoreWritten = json["flowLineIgnoreWritten"].Boolean();
            FlowLineResetComplete = json["flowLineResetComplete"].Boolean();
            FlowLineResetCorner = json["flowLineResetCorner"].Boolean();
            FlowLineResetFlip = json["flowLineResetFlip"].Boolean();
            FlowLineReservePreviousVid = json["flowLineReservePreviousVid"].Boolean();
        }
        // Reading ProjectName here reads Project.txt from disk.
        Logger.Write("Config", nameof(ProjectName), ProjectName);
        Logger.Write("Config", nameof(FlowLineReadFunc), FlowLineReadFunc);
        Logger.Write("Config", nameof(FlowLineWriteFunc), FlowLineWriteFunc);
        Logger.Write("Config", nameof(FlowLineReviewFunc), FlowLineReviewFunc);
        Logger.Write("Config", nameof(FlowLineIgnoreWritten), FlowLineIgnoreWritten);
        Logger.Write("Config", nameof(FlowLineResetComplete), FlowLineResetComplete);
        Logger.Write("Config", nameof(FlowLineResetCorner), FlowLineResetCorner);
        Logger.Write("Config", nameof(FlowLineResetFlip), FlowLineResetFlip);
        Logger.Write("Config", nameof(FlowLineReservePreviousVid), FlowLineReservePreviousVid);
    }



    /// <summary>
    /// 是否允许 NG 条码。
    /// </summary>
    public static bool AllowBarcodeNG
    {
        // GetProjectName returns null when Project.txt is missing or empty, which compares unequal
        // and yields false.
        get
        {
            // Exact, case-sensitive comparison against the name read from Project.txt.
            if (GetProjectName() == "valritra")
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// 是否使用大理英利相关功能。
    /// </summary>
    public static bool UseGaltavoArrived
    {
        get
        {
            return false;
        }
    }



    /// <summary>
    /// 项目名称。
    /// </summary>
    public static string ProjectName { get { return GetProjectName(); } }

    /// <summary>
    /// 读号功能键 ID 。
    /// </summary>
    public static int FlowLineReadFunc { get; private set; }
    /// <summary>
    /// 写号功能键 ID 。
    /// </summary>
    public static int FlowLineWriteFunc { get; private set; }
    /// <summary>
    /// 过站判定功能键 ID 。
    /// </summary>
    public static int FlowLineReviewFunc { get; private set; }
    /// <summary>
    /// 是否读到号不写号也不复判。
    /// </summary>
    public static bool FlowLineIgnoreWritten { get; private set; }
    /// <summary>
    /// 是否在复判后写没有块的完成写号信号。
    /// </summary>
    public static bool FlowLineResetComplete { get; private set; }
    /// <summary>
    /// 是否每轮复归 Corner 。
    /// </summary>
    public static bool FlowLineResetCorner { get; private set; }
    /// <summary>
    /// 是否复归 Flip 。
    /// </summary>
    public static bool FlowLineResetFlip { get; private set; }
    /// <summary>
    /// 是否保留上一个 VID 。
    /// </summary>
    public static bool FlowLineReservePreviousVid { get; private set; }

    /// <summary>
    /// 加载上一个的 VID 。
    /// </summary>
    /// <returns></returns>
    public static bool LoadPreviousVid(out string barcode, out int vid)
    {
        // With the flag off, the file is never read and the method reports false with a null
        // barcode and a VID of zero.
        if (FlowLineReservePreviousVid)
        {
            var jsonFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PreviousVid.json");
            var jsonText = StorageUtility.ReadFile(jsonFilePath).Text();
            var json = Json.From(jsonText);
            // Content that parses to something other than an object is handled like an unreadable
            // file.
            if (json && json.IsObject)
            {
                barcode = json["barcode"];
                vid = json["vid"].Int32();
                return true;
            }
        }
        // Out parameters must be assigned on every path that returns false.
        barcode = null;
        vid = 0;
        return false;
    }

    /// <summary>
    /// 保存上一个的 VID 。
    /// </summary>
    /// <returns></returns>
    public static void SavePreviousVid(string barcode, int vid)
    {
        // Writes whether or not FlowLineReservePreviousVid is set, and replaces the whole file on
        // each call.
        var jsonFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PreviousVid.json");
        // The anonymous type supplies members named barcode and vid, which match the keys
        // LoadPreviousVid reads.
        var json = Json.From(new { barcode, vid });
        File.WriteAllBytes(jsonFilePath, json.ToString().Bytes());
    }

    // 读取项目名称。
    private static string GetProjectName()
    {
        // 读取项目名称。
        var file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Project.txt");
        if (!File.Exists(file))
        {
            return null;
        }
        var bytes = File.ReadAllBytes(file);
        // A zero-length file is handled the same as a missing one.
        if (bytes.Length < 1)
        {
            return null;
        }
        // Only BOM, CR and LF are trimmed, so spaces or tabs remain: content "valritra " would not
        // match the check in AllowBarcodeNG.
        Encoding encode;
        // Bytes that pass the UTF-8 check are decoded as UTF-8, and any other bytes use the
        // platform default encoding.
        if (TextUtility.IsUTF8(bytes))
        {
            encode = Encoding.UTF8;
        }
        else
        {
            encode = Encoding.Default;
        }
        // A byte-order mark and leading or trailing line breaks are not part of the name.
        return encode.GetString(bytes).Trim('\uFEFF', '\r', '\n');
    }
}
