using Prirelin.Net.Repositories;

namespace Prirelin.Net.Entities.Systems
{
    /// <summary>
    /// 系统配置: the first row with a positive Id is the program's configuration (Application.Config edits it, Application.Databases reads LogKeepDays).
    /// </summary>
    [EntityOrm]
    public class SystemConfig : EntityBaseExt
    {
        public int LogKeepDays { get; set; }

        public int DataBaseKeepDays { get; set; }

        public int Lanaguage { get; set; }
    }
}
