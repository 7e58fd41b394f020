/*
 * Holds three integer settings, two day counts and a language value, each behind a property whose
 * setter calls the inherited OnPropertyChanged only when the value changes.
 */
namespace Application.Config.Models
{
    /// <summary>
    /// 系统配置模型
    /// </summary>
    public class SystemConfigModel : Application.Share.Models.BaseModel
    {
        /// <summary>
        /// No range check is applied, so zero or negative day counts are stored as given.
        /// </summary>
        private int logKeepDays;
        /// <summary>
        /// 日志保留天数
        /// </summary>
        public int LogKeepDays
        {
            get => logKeepDays;
            set
            {
                // Assigning the same value returns early, so no change notification is raised.
                if (logKeepDays == value) return;
                logKeepDays = value;
                // Runs after the field is written, so anything reacting to the notification reads
                // the new value.
                OnPropertyChanged(nameof(LogKeepDays));
            }
        }

        private int dataBaseKeepDays;
        /// <summary>
        /// 数据库日志保留天数
        /// </summary>
        public int DataBaseKeepDays
        {
            get => dataBaseKeepDays;
            set
            {
                if (dataBaseKeepDays == value) return;
                dataBaseKeepDays = value;
                OnPropertyChanged(nameof(DataBaseKeepDays));
            }
        }

        private int lanaguage;
        /// <summary>
        /// 语言
        /// </summary>
        public int Lanaguage
        {
            get => lanaguage;
            set
            {
                // The same equality guard as the other setters, so repeated assignments stay
                // silent.
                if (lanaguage == value) return;
                lanaguage = value;
                OnPropertyChanged(nameof(Lanaguage));
            }
        }
    }
}
