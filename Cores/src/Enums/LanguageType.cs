using System.ComponentModel;

namespace Cores.Enums
{
    /// <summary>
    /// 支持的语言类型
    /// </summary>
    public enum LanguageType
    {
        /// <summary>
        /// 中文简体
        /// </summary>
        [Description("简体中文")]
        CN = 0,
        /// <summary>
        /// 中文繁体
        /// </summary>
        [Description("繁体中文")]
        TW = 1,
        /// <summary>
        /// 英语
        /// </summary>
        [Description("英文")]
        EN = 2
    }
}
