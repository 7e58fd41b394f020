namespace Cores.Languages
{
    /// <summary>
    /// 英文。
    /// </summary>
    public class EnglishLanguage : DefaultLanguage
    {
        /// <summary>
        /// 英文。
        /// </summary>
        public EnglishLanguage()
        {
        }
    }
}
