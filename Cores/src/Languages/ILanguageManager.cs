using Cores.Enums;

namespace Cores.Languages
{
    /// <summary>
    /// 定义语言管理的基本功能
    /// </summary>
    public interface ILanguageManager
    {

        /// <summary>
        /// Looks up display text by key; which language applies follows Current, as changed through
        /// Set.
        /// </summary>
        string this[string key] { get; }

        /// <summary>
        /// 当前的语言
        /// </summary>
        LanguageType Current { get; }
        /// <summary>
        /// 设置对应的语言类型
        /// </summary>
        /// <param name="language"></param>
        void Set(LanguageType language);
    }
}
