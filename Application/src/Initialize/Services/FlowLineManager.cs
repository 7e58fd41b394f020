/*
 * Runs the flow line device side of the process. The constructor loads the project, builds the
 * comm service and starts a long-running poll loop. The loop connects the device when needed and
 * reads the in-position address every heartbeat. It publishes communication and in-position state,
 * and a changed non-zero value or a manual trigger sends a TriggerInpostion ProcessEvent.
 * ReleaseModuleEvent writes 1 to the feedback address with read-back checks, publishes the result
 * and forwards the context to EndtWork. UpdateProjectEvent can replace _project and _commService
 * while the loop and the handlers read them.
 */
using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Types;
using Prirelin.Net.Entities.Projects;
using WellaVia.Cores;
using WellaVia.Utilities.ComTypes;
using Cores.Extensions;
using Cores.Ioc;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Initialize.Services
{
    [ExportedService]
    public class FlowLineManager
    {
        /// <summary>
        /// Null until a project is found, and every path checks it before using it.
        /// </summary>
        private ProjectConfig? _project;
        /// <summary>
        /// Set by the ManualTrigger handler and cleared by the poll loop when it starts the manual
        /// flow.
        /// </summary>
        private bool _triggerFlow;
        private bool _manualGrading;
        /// <summary>
        /// Static, so cancelling it stops the loops and waits of every instance, and it is never
        /// replaced, so a cancellation lasts for the rest of the process.
        /// </summary>
        private static CancellationTokenSource _tokenSource = new();
        public int ManualGradingTrayNo { get; set; }
        /// <summary>
        /// Gates only the automatic trigger on the in-position signal; the manual trigger runs
        /// whatever this flag says.
        /// </summary>
        public bool WorkControlFlag { get; set; } = true;
        /// <summary>
        /// Template context that only the poll loop changes; each publish sends a deep copy, so
        /// subscribers never share it.
        /// </summary>
        private readonly ProcessContext _context = new ProcessContext();
        private ICommService? _commService;
        public FlowLineManager()
        {
            // Runs before StartTask so the loop's first pass can already find a service.
            UpdateProject();
            // A reload swaps in a newly created service, and the loop connects it once it reports
            // not connected.
            PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Subscribe(() =>
            {
                UpdateProject();
            });
            StartTask();
            // Cancellation comes first so the loop stops instead of reconnecting the service being
            // disconnected.
            PrismProvider.EventAggregator.GetEvent<CloseAppEvent>().Subscribe(res =>
            {
                CancelTask();
                _commService?.Disconnect();
            });

            PrismProvider.EventAggregator.GetEvent<WorkControlEvent>().Subscribe(flag =>
            {
                WorkControlFlag = flag;
                LoggerService.LoggerInfo("【工作控制】分档流程控制为【" + (WorkControlFlag ? "工作状态" : "停止状态") + "】");
            });

            // Only raises the flag; the poll loop starts the flow on a later pass.
            PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Subscribe((ctx) =>
            {
                _triggerFlow = true;
            }, arg => arg.CurrentEvent == ProcessEventType.ManualTrigger);


            // Prism's default subscription runs on the publisher's thread, so the delays and
            // retries below block whoever published ReleaseModuleEvent.
            PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Subscribe((ctx) =>
            {
                // Working on a deep copy keeps ReleaseModule and next-process changes off the
                // publisher's object.
                var copy = ctx.DeepCopy();
                try
                {
                    if (_project == null)
                    {
                        LoggerService.LoggerInfo("【放行组件】未配置项目",copy.Barcode);
                        return;
                    }
                    if (_commService == null)
                    {
                        // With no service, the event is dropped after five seconds: no release
                        // state is published and no next step follows.
                        Task.Delay(5000, _tokenSource.Token).Wait();
                        return;
                    }
                    if (!_commService.IsConnected)
                    {
                        LoggerService.LoggerInfo("【放行组件】设备未连接", copy.Barcode);
                        return;
                    }
                    var result = true;
                    if (string.IsNullOrEmpty(_project.FLFeedbackAddr))
                    {
                        LoggerService.LoggerInfo("【放行组件】未配放行组件地址", copy.Barcode);
                        return;
                    }
                    // Up to ten attempts. A write that succeeds and reads back 1 ends the loop at
                    // once. A read-back mismatch retries immediately, and a failed read retries
                    // after 100 ms. A failed write marks ReleaseModule false and moves to the next
                    // attempt. For example, success on the first try publishes "1" after one write
                    // and one read, while ten failed writes publish "0".
                    for (var i = 0; i < 10; i++)
                    {
                        try
                        {
                            // Blocks until the device reconnects or cancellation is requested; its
                            // return value is not used.
                            AssertPlcConnection();

                            // Typed as short so the write and the ReadInt16 read-back compare the
                            // same width.
                            var pendingValue = (short)1;

                            var write = _commService.Write(_project.FLFeedbackAddr, pendingValue);

                            LoggerService.LoggerInfo("【放行组件】地址【" + _project.FLFeedbackAddr + "】,值【1】，结果:" + (write.IsSuccess ? "成功" : "失败"),
                                 copy.Barcode);
                            // Each attempt starts from its own write result, so a failed write or
                            // read-back does not fail the attempts after it.
                            result = write.IsSuccess;
                            if (result)
                            {
                                LoggerService.LoggerInfo("【放行组件】写入成功，开始读取写入的值[1]",
                                  copy.Barcode);
                                var read = _commService.ReadInt16(_project.FLFeedbackAddr);
                                if (read.IsSuccess)
                                {
                                    if (read.Content != pendingValue)
                                    {
                                        LoggerService.LoggerInfo("【放行组件】写入值不相等读取值，写入放行操作失败，并重试一次",
                                            copy.Barcode);
                                        result = false;
                                        continue;
                                    }
                                    result = true;
                                    LoggerService.LoggerInfo("【放行组件】写入值相等读取值，写入放行操作成功",
                                        copy.Barcode);
                                    break;
                                }

                                result = false;
                                LoggerService.LoggerInfo("【放行组件】读取写入值失败，并重试一次",
                                       copy.Barcode);
                                // This pause does not take the token, so it runs even after
                                // cancellation.
                                Task.Delay(100).Wait();
                                continue;
                            }
                            LoggerService.LoggerInfo("【放行组件】失败",
                                       copy.Barcode);
                            // Stays false for the rest of this event even if a later attempt
                            // succeeds.
                            copy.ReleaseModule = false;
                        }
                        catch (Exception ex)
                        {
                            // An exception costs one attempt, and the loop continues with the
                            // next.
                            LoggerService.LoggerInfo("【放行组件】写入数据出错: " + ex.Message,
                                copy.Barcode);
                        }
                    }
                    // "1" or "0" here becomes the success or failure text in
                    // FlowLineReleaseViewModel.
                    PrismProvider.EventAggregator.GetEvent<StateEvent>().Publish(new StateEventArg
                    {
                        State = result ? "1" : "0",
                        StateName = StateNameType.FLReleaseSign
                    });
                    // The context moves on to EndtWork whether the release succeeded or not.
                    copy.SetNextProcess(ProcessEventType.EndtWork);
                    PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(copy);
                }
                catch (Exception ex)
                {
                    // If anything escapes here, no release state or next process is published for
                    // this context.
                    LoggerService.LoggerInfo("【放行组件】出错:" + ex.Message, copy.Barcode);
                }

            }, arg => arg.CurrentEvent == ProcessEventType.ReleaseModuleEvent);
        }

        /// <summary>
        /// Blocks while the device is disconnected, waiting in rounds of ten 300 ms checks plus a
        /// 300 ms pause, until the device is connected or the tasks are cancelled. Reconnecting is
        /// left to the polling loop.
        /// </summary>
        private bool AssertPlcConnection()
        {
            // Returns false only when there is no project; it returns true after cancellation as
            // well.
            if (_project == null) return false;
            // The token is rechecked each round, so cancellation ends the wait.
            while (!_commService.IsConnected && !_tokenSource.IsCancellationRequested)
                try
                {
                    LoggerService.LoggerInfo("【PLC连接】设备掉线, 开始断线重连");

                    // Counts the checks made in this round, at most ten.
                    var count = 0;
                    for (var i = 0; i < 10; i++)
                    {
                        count++;

                        // On cancellation Wait throws; the empty catch swallows it and the while
                        // condition then exits.
                        Task.Delay(300, _tokenSource.Token).Wait();
                        if (_commService.IsConnected)
                        {
                            LoggerService.LoggerInfo($"【PLC连接】共等待设备连接时间:{i + 1}秒后，设备连接结果为【成功】");
                            break;
                        }

                        LoggerService.LoggerInfo($"【PLC连接】共等待设备连接时间:{i + 1}秒后，设备连接结果为【失败】");
                    }

                    LoggerService.LoggerInfo(
                        $"【PLC连接】设备连接[{count}]次后的结果为【{(_commService.IsConnected ? "成功" : "失败")}】");
                    Task.Delay(300, _tokenSource.Token).Wait();
                }
                catch (Exception) { }

            return true;
        }
        /// <summary>
        /// Looks up the project, then resolves and creates the comm service named by its flow line
        /// device settings.
        /// </summary>
        public void UpdateProject()
        {
            // Takes the current project first and asks ProjectInfo to reload only when none is
            // set.
            _project = ProjectInfo.Project;
            if (_project == null)
            {
                _project = ProjectInfo.OnUpdateProject();

                if (_project == null)
                    return;
            }
            var deviceType = _project.FlowLineDeviceType;
            var deviceName = _project.FlowLineDeviceName;
            // Without a device type and name, the previous service, if any, is kept.
            if (string.IsNullOrEmpty(deviceType) || string.IsNullOrEmpty(deviceName))
                return;

            // Enum.Parse throws for a name that is not a DeviceType member, and nothing in this
            // method catches it.
            var projectDeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), deviceType);

            var serviceType = GetProtocolType(projectDeviceType, deviceName);
            var result = CommServiceFactory.CreateService(serviceType);
            if (!result.IsSuccess)
            {
                LoggerService.LoggerInfo("【构造采集服务】出错:" + result.Message);
                return;
            }
            // Replaced only when creation succeeds; a failure keeps the old service.
            _commService = result.Content;
        }

        /// <summary>
        /// Finds the class marked with a matching DeviceTypeAttribute, then the public static field
        /// on it whose Description equals the device name, and returns that field's
        /// ProtocolTypeAttribute value. Returns null when no class or field matches.
        /// </summary>
        private ProtocolType? GetProtocolType(DeviceType deviceType, string deviceName)
        {
            var assemblies = PrismProvider.Assemblies;
            Type? type = null;
            // The first assembly whose DeviceType-marked classes hold a match decides; later ones
            // do not overwrite it.
            foreach (var assembly in assemblies)
            {
                var tTypes = assembly.GetTypes().Where(p => p.IsDefined(typeof(WellaVia.Utilities.Attributes.DeviceTypeAttribute))).ToArray();
                if (tTypes != null && tTypes.Length != 0)
                    type ??= tTypes.FirstOrDefault(m => m.GetCustomAttribute<WellaVia.Utilities.Attributes.DeviceTypeAttribute>().DeviceType == deviceType);
            }
            // string.Equals is ordinal and case-sensitive, so the name must match the Description
            // exactly.
            var dField = type?.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                   .FirstOrDefault(m => m.GetCustomAttribute<DescriptionAttribute>().Description.Equals(deviceName));

            if (dField == null) return null;

            return dField.GetCustomAttribute<WellaVia.Utilities.Attributes.ProtocolTypeAttribute>()?.ProtoclType;
        }

        /// <summary>
        /// Each read of _flowLineTask builds a new task, so every call to StartTask starts another
        /// poll loop.
        /// </summary>
        public void StartTask()
        {
            _flowLineTask.Start();
        }
        public void CancelTask()
        {
            _tokenSource.Cancel();
        }

        /// <summary>
        /// Returns a new, unstarted outer task on each read. When started, it launches the
        /// long-running loop through StartNew, returns it as the inner task and then completes at
        /// once.
        /// </summary>
        private Task<Task> _flowLineTask
        {
            get
            {
                return new Task<Task>(() =>
                {
                    return Task.Factory.StartNew(() =>
                    {
                        // Holds the last value read successfully, for change detection; it is not
                        // updated when a read fails.
                        int stateValue = 0;
                        long passCount = 0; 
                        while (!_tokenSource.Token.IsCancellationRequested)
                        {
                            try
                            {

                                // Each missing prerequisite below waits five seconds, or until
                                // cancellation, and then rechecks.
                                if (_project == null)
                                {
                                    Task.Delay(5000, _tokenSource.Token).Wait();
                                    continue;
                                }
                                if (_commService == null)
                                {
                                    Task.Delay(5000, _tokenSource.Token).Wait();
                                    continue;
                                }
                                if (string.IsNullOrEmpty(_project.FLInpositionAddr))
                                {
                                    Task.Delay(5000, _tokenSource.Token).Wait();
                                    continue;
                                }
                                if (!_commService.IsConnected)
                                {
                                    var connectOption = new ConnectionOptions();
                                    // The IP must parse as an address before any connect is tried.
                                    if (string.IsNullOrEmpty(_project.FlowLineDeviceIp) || !IPAddress.TryParse(_project.FlowLineDeviceIp, out var ip))
                                    {
                                        LoggerService.LoggerInfo("【流水线】设备连接IP不正确或者未提供");

                                        Task.Delay(3000, _tokenSource.Token).Wait();
                                        continue;
                                    }

                                    // Ports outside 0 to 65535 are rejected and retried every
                                    // three seconds.
                                    if (_project.FlowLineDevicePort < 0 || _project.FlowLineDevicePort > 65535)
                                    {
                                        LoggerService.LoggerInfo("【流水线】设备连接Port不正确或者未提供");

                                        Task.Delay(3000, _tokenSource.Token).Wait();
                                        continue;
                                    }
                                    // Fixed values; only the IP and port come from the project.
                                    connectOption.Rack = 0;
                                    connectOption.Slot = 1;
                                    connectOption.Ip = _project.FlowLineDeviceIp;
                                    connectOption.Port = _project.FlowLineDevicePort;
                                    connectOption.EndianType = EndianType.ABCD;

                                    LoggerService.LoggerInfo($"【流水线】设备开始连接【{connectOption.Ip}:{connectOption.Port}】");

                                    // Drops any earlier session and pauses 100 ms before
                                    // connecting again.
                                    _commService.Disconnect();
                                    Task.Delay(100).Wait();
                                    var result = _commService.Connect(connectOption);
                                    LoggerService.LoggerInfo($"【流水线】设备连接【{connectOption.Ip}:{connectOption.Port}】,结果:{(result.IsSuccess ? "成功" : "失败")}");
                                    // Success is judged by IsConnected; result.Message is used
                                    // only for the log.
                                    if (!_commService.IsConnected)
                                    {
                                        LoggerService.LoggerInfo("【流水线】设备连接失败原因: " + result.Message);
                                        Task.Delay(3000, _tokenSource.Token).Wait();
                                        continue;
                                    }
                                }
                                // Communication state is republished on every pass, not only when
                                // it changes.
                                PrismProvider.EventAggregator.GetEvent<StateEvent>().Publish(new StateEventArg
                                {
                                    State = _commService.IsConnected ? "在线" : "掉线",
                                    StateName = StateNameType.DeviceCommunication
                                });
                                var inposition = _commService.ReadInt16(_project.FLInpositionAddr);

                                // A failed read publishes "掉线" and waits five seconds, leaving
                                // stateValue as it was.
                                if (!inposition.IsSuccess)
                                {
                                    LoggerService.LoggerInfo("【流水线】到位信号【" + _project.FLInpositionAddr + "】读取结果失败: " + inposition.Message);
                                    PrismProvider.EventAggregator.GetEvent<StateEvent>().Publish(new StateEventArg
                                    {
                                        State = "掉线",
                                        StateName = StateNameType.DeviceCommunication
                                    });
                                    Task.Delay(5000, _tokenSource.Token).Wait();
                                    continue;
                                }

                                var value = inposition.Content;
                                // The raw value is published as text on every pass;
                                // FlowInPositionViewModel treats "1" as in position and any other
                                // value as waiting.
                                PrismProvider.EventAggregator.GetEvent<StateEvent>().Publish(new StateEventArg
                                {
                                    State = value.ToString(),
                                    StateName = StateNameType.FLInpositionSgin
                                });
                                // Stamped on every pass, so a published copy carries the time of
                                // the read that triggered it.
                                _context.StartTime = DateTime.Now;
                                // Triggers when a non-zero value differs from the previous one.
                                // Reads of 0, 0, 1, 1, 0, 2 trigger at the first 1 and at the 2,
                                // and a direct change from 1 to 2 also triggers. While work
                                // control is stopped, the change is still recorded below, so
                                // turning work control back on does not trigger for a value that
                                // is still held.
                                if (value != 0 && stateValue != value)
                                {
                                    if (!WorkControlFlag)
                                    {
                                        LoggerService.LoggerInfo("【流水线】当前分档控制为停止状态，无法进行自动触发分档");
                                    }
                                    else
                                    {
                                        LoggerService.LoggerInfo($"【流水线】到位信号【{_project.FLInpositionAddr}】值为【{value}】，触发流程工作");
                                        _context.SetNextProcess(ProcessEventType.TriggerInpostion);
                                        PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(_context.DeepCopy());
                                    }
                                }
                                else if (_triggerFlow)
                                {
                                    _triggerFlow = false;
                                    LoggerService.LoggerInfo("【流水线】手动触发流程工作");
                                    _context.SetNextProcess(ProcessEventType.TriggerInpostion);
                                    PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(_context.DeepCopy());
                                }
                                // Updated on every successful read, including zeros, so the next
                                // non-zero value counts as a change.
                                stateValue = value;
                                passCount++;
                            }
                            catch (Exception ex)
                            {
                                LoggerService.LoggerInfo("【流水线】读取数据出错Message:" + ex.Message);
                                LoggerService.LoggerInfo("【流水线】读取数据出错StackTrace:" + ex.StackTrace);
                            }
                            try
                            {
                                // Waits FLHbInterval milliseconds between polls, or 100 when it is
                                // zero or negative; cancellation throws here, the empty catch
                                // swallows it and the while condition exits.
                                Task.Delay(_project.FLHbInterval <= 0 ? 100 : _project.FLHbInterval, _tokenSource.Token).Wait();
                            }
                            catch { }
                        }
                        // Reached only after cancellation is requested.
                        LoggerService.LoggerInfo("【流水线】设备停止工作");

                    }, _tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                });
            }
        }
    }
}
