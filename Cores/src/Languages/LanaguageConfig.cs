namespace Cores.Languages
{
    /// <summary>
    /// 语言配置实体。
    /// </summary>
    public class LanaguageConfig
    {
        /// <summary>
        /// 语言。
        /// </summary>
        public int Lanaguage { get; set; }
    }
}
