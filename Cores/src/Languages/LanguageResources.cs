/*
 * Holds the current language object in a shared static field. The static constructor picks Chinese
 * or English from the current culture, and SetLanguage can replace the choice at any time.
 */
using System;

namespace Cores.Languages
{
    /// <summary>
    /// 当前语言资源。
    /// </summary>
    public class LanguageResources
    {
        /// <summary>
        /// 当前语言资源。
        /// </summary>
        public static DefaultLanguage Language;

        /// <summary>
        /// 初始化加载最新的语言资源。
        /// </summary>
        static LanguageResources()
        {
            Language = new DefaultLanguage();
            var culture = System.Globalization.CultureInfo.CurrentCulture.ToString();
            // CultureInfo names look like "zh-CN" or "en-US", and only the "zh" prefix is tested.
            if (culture.StartsWith("zh")) SetLanguage(new ChineseLanguage());
            else SetLanguage(new EnglishLanguage());
        }

        /// <summary>
        /// 设置语言资源。
        /// </summary>
        /// <param name="lang"></param>
        public static void SetLanguage(DefaultLanguage lang)
        {
            Language = lang;
        }
    }
}
