using Prirelin.Net.Repositories;

namespace Prirelin.Net.Entities.Systems
{
    /// <summary>
    /// 系统配置: the first row with a positive Id is the program's configuration (001 edits it, 002 reads LogKeepDays).
    /// </summary>
    [EntityOrm]
    public class SystemConfig : EntityBaseExt
    {
        public int LogKeepDays { get; set; }

        public int DataBaseKeepDays { get; set; }

        public int Lanaguage { get; set; }
    }
}
