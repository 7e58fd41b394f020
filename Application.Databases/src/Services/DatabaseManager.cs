/*
 * Deletes old Log rows on an hourly timer and on request. The timer reads the retention days from
 * the system config, seeding a 7-day config if none exists, and removes logs older than that
 * cutoff, capped per run. A LogClearEvent removes every log older than its date. Both paths go
 * through ClearDate under one static lock, and CloseAppEvent disposes the timer.
 */
using Application.Share.Events;
using Application.Share.Loggers;
using Prirelin.Net.Entities.Logs;
using Prirelin.Net.Entities.Systems;
using Cores.Ioc;
using Prism.Events;

namespace Application.Databases.Services
{
    [ExportedService(AutoIntilize = true)]
    public class DatabaseManager
    {
        private System.Threading.Timer _timer;
        private static object _lock=new object();
        public DatabaseManager()
        {
            PrismProvider.EventAggregator.GetEvent<CloseAppEvent>().Subscribe(res =>
            {
                _timer?.Dispose();
            });

            PrismProvider.EventAggregator.GetEvent<LogClearEvent>().Subscribe(date =>
            {
                // On-request clears pass int.MaxValue so every log older than date goes in one
                // delete. A failure is logged, not thrown into the screen that asked.
                try
                {
                    ClearDate(date, int.MaxValue);
                }
                catch (Exception ex)
                {
                    LoggerService.LoggerInfo($"【日志清除】清除日志出错:{ex.Message}");
                }
            });

            // The first run comes one minute after construction, then hourly: built at 10:00, it
            // fires at 10:01, 11:01 and so on.
            _timer = new System.Threading.Timer(TimerCallback, null, TimeSpan.FromMinutes(1), TimeSpan.FromHours(1));
        }

        private void TimerCallback(object? state)
        {
            LoggerService.LoggerInfo("【日志清除】开始清除日志");

            // A failure is logged here: thrown out of a timer callback it would end the program.
            try
            {
                var logConfig = PrismProvider.DB.Queryable<SystemConfig>().Where(m => m.Id > 0).First();
                if (logConfig == null)
                {
                    logConfig = new SystemConfig();
                    logConfig.LogKeepDays = 7;
                    PrismProvider.DB.Insertable<SystemConfig>(logConfig).ExecuteCommand();
                }
            
                // With LogKeepDays 7, the cutoff is the current time less 7 days, so a log written
                // 8 days ago goes and one from 6 days ago stays.
                var beforeDate = DateTime.Now.AddDays(-logConfig.LogKeepDays);
                ClearDate(beforeDate);
            }
            catch (Exception ex)
            {
                LoggerService.LoggerInfo($"【日志清除】清除日志出错:{ex.Message}");
            }
        }

        private void ClearDate(DateTime date, int size = 10000)
        {
            // The static lock keeps a timer run and an on-request clear from deleting at the same
            // time.
            lock (_lock)
            {
                // Ids of up to size logs older than date are selected, then deleted by that id
                // list. With the timer's default of 10000, a backlog of 25000 takes three hourly
                // runs.
                var count = PrismProvider.DB.Deleteable<Log>().In(it => it.Id, PrismProvider.DB.Queryable<Log>().Where(m => m.CreateTime < date).Skip(0).Take(size).Select(it => it.Id)).ExecuteCommand();
                LoggerService.LoggerInfo($"【日志清除】清除日志数量:{count}条");
            }
        }
    }
}
