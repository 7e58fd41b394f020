namespace Cores.Languages
{
    /// <summary>
    /// 中文。
    /// </summary>
    public class ChineseLanguage : DefaultLanguage
    {
        /// <summary>
        /// 中文。
        /// </summary>
        public ChineseLanguage()
        {
        }
    }
}
