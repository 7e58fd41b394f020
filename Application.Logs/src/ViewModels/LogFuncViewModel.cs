/*
 * Keeps an on-screen list of recent log entries, fed by events published through the shared event
 * aggregator. Each LogEvent is handed to the UI dispatcher, where Log stores it in the database
 * and mirrors Info and Error entries to the file logger. When display is enabled, Log also puts
 * the entry at the top of LogList and trims the oldest entry once the list passes the limit.
 * LogEnableEvent toggles RefreshLogFlag, and LogLimitEvent sets the limit that Log reads on its
 * next call.
 */
using System;
using System.Collections.ObjectModel;
using Application.Share.Events;
using Prirelin.Net.Entities.Logs;
using Cores.Ioc;
using CommunityToolkit.Mvvm.ComponentModel;
using Loggers;
using NLog;
using Prism.Events;

namespace Application.Logs.ViewModels
{
    /**
     * 日志功能
     */
    public class LogFuncViewModel : ObservableObject
    {
        //总算数
        private int _logLimit = 200;

        //日志列表
        private ObservableCollection<LogModel> _logList = new ObservableCollection<LogModel>();

        /// <summary>
        /// 日志列表
        /// </summary>
        public ObservableCollection<LogModel> LogList
        {
            get => _logList; set
            {
                if (object.Equals(this._logList, value))
                    return;
                this._logList = value;
                this.OnPropertyChanged(nameof(LogList));
            }
        }

        //日志使能
        private bool _refreshLogFlag = true;

        /// <summary>
        /// When false, Log still saves and file-logs each entry but adds nothing to LogList.
        /// </summary>
        public bool RefreshLogFlag
        {
            get => _refreshLogFlag; set
            {
                if (_refreshLogFlag == value)
                    return;
                _refreshLogFlag = value;
                OnPropertyChanged(nameof(RefreshLogFlag));
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        public LogFuncViewModel()
        {

            LogList.Add(new LogModel
            {
                LoggedTime = DateTime.Now,
                Message = "日志功能启动",
            });

            //初始化
            Initizlization();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Initizlization()
        {

            //日志
            PrismProvider.EventAggregator.GetEvent<LogEvent>().Subscribe((log) =>
            {
                // BeginInvoke queues Log onto the UI dispatcher without blocking the publisher, so
                // LogList is changed on that thread; the database write runs there too.
                PrismProvider.Dispatcher.BeginInvoke(() =>
                {
                    Log(log);
                });
            });

            //日志使能
            PrismProvider.EventAggregator.GetEvent<LogEnableEvent>().Subscribe((enabled) =>
            {
                RefreshLogFlag = enabled;
            });

            //日志上限
            PrismProvider.EventAggregator.GetEvent<LogLimitEvent>().Subscribe(limit =>
            {
                // Negative limits fall back to 200; zero and positive values are kept as given.
                if (limit < 0)
                    limit = 200;
                _logLimit = limit;
            });
        }

        private void Log(LogModel log)
        {

            // LoggedTime is stamped with the handling time, not copied from the published entry.
            Log dbLog = new Log
            {
                Message = log.Message,
                Level = log.Level,
                LoggedTime = DateTime.Now,
                Logger = log.Logger,
                Callsite = log.Callsite,
            };

            try
            {
                PrismProvider.DB.Insertable(dbLog).ExecuteCommand();
            }
            catch (Exception ex)
            {
                // The save failure is listed even when display is disabled, and the file logging
                // below still runs.
                LogList.Insert(0, new LogModel
                {
                    LoggedTime = dbLog.LoggedTime,
                    Message = "【日志】保存出错: " + (ex.Message)
                });
            }

            //文件保存
            if (dbLog.Level == LogLevel.Info.ToString())
            {
                // Levels are compared as strings with NLog's level names, so only Info and Error
                // entries reach the file logger.
                Loggers.Logs.Loginfo(dbLog.Message ?? string.Empty, dbLog.Callsite ?? string.Empty);
            }
            else if (dbLog.Level == LogLevel.Error.ToString())
            {
                // A published entry carries its error text in Message; it has no exception field.
                Loggers.Logs.LogError(dbLog.Message, dbLog.Callsite ?? string.Empty);
            }

            if (!this.RefreshLogFlag)
                return;

            LogList.Insert(0, new LogModel
            {
                LoggedTime = dbLog.LoggedTime,
                Message = dbLog.Message
            });

            // At most one entry is dropped per call: with a limit of 200, the 201st entry pushes
            // out the oldest one at the end of the list.
            if (LogList.Count > _logLimit)
                LogList.RemoveAt(LogList.Count - 1);
        }
    }
}
