/*
 * Process-wide flag, set true when AddSqlSugarClient creates a new database file.
 */
namespace Prirelin.Net.Repositories.Consts
{
    public class DbConsts
    {
        /// <summary>
        /// 数据库初始化标志
        /// </summary>
        public static bool DbFirstIntiEnabled { get; set; }
    }
}
