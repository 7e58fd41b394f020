namespace Cores.Languages
{
    /// <summary>
    /// 默认语言（英文）
    /// </summary>
    public class DefaultLanguage
    {
        /// <summary>
        /// 默认语言（英文）
        /// </summary>
        public DefaultLanguage()
        {
        }
    }
}
