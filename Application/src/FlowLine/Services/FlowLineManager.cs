/*
 * Connects one long-running polling loop and several event handlers to a flow-line PLC, opening
 * and closing a connection for every read or write. The loop is started from the constructor. On
 * each pass it toggles a heartbeat, reports virtual ids and tray counts under a lock on the shared
 * process context, and on a new in-position edge reads a barcode and publishes a
 * ReadBarcodeProcess event with a copy of that context. Manual trigger and manual grading events
 * only set flags, which the loop consumes on passes without a new edge. A FeedbackProcess event
 * runs a write-and-verify sequence and then publishes UploadCompleteProcess.
 */
using System.ComponentModel;
using System.Net;
using System.Reflection;
using Application.Share.Types;
using Cores.Extensions;
using Mapster;

namespace Application.FlowLine.Services;

/// <summary>
/// 流水线管理器<br />
/// 提供和流水线服务端的网络连接功能。
/// </summary>
[Cores.Ioc.ExportedService(Cores.Ioc.Lifetime.Singleton, AutoIntilize = true)]
public class FlowLineManager
{
    /// <summary>
    /// 项目配置
    /// </summary>
    Prirelin.Net.Entities.Projects.ProjectConfig _project;
    /// <summary>
    /// 是否进行工序流转
    /// </summary>
    public bool WorkControlFlag { get; set; } = true;
    /// <summary>
    /// 手动触发标识
    /// </summary>
    bool _triggerFlow = false;

    /// <summary>
    /// 手动分档标识
    /// </summary>
    bool _manualGrading = false;

    /// <summary>
    /// Tray number for the next manual grading run. The manual grading event sets it together with
    /// _manualGrading, and the loop copies it into the context's TrayNo when it handles that flag.
    /// </summary>
    public int ManualGradingTrayNo { get; set; } = 0;


    #region 通讯服务
    /// <summary>
    /// 通讯服务
    /// </summary>
    private WellaVia.Cores.ICommService? _commService;

    /// <summary>
    /// 指示PLC是否连接
    /// </summary>
    private bool CommServiceIsConnected => true;

    private const bool UseShortConnection = true;

    /// <summary>
    /// 使用通讯服务
    /// </summary>
    private T? UseCommService<T>(Func<WellaVia.Cores.ICommService, T> callback)
    {
        // Checks run in order. A missing IP, an unparsable IP or a port outside 1–65535 throws
        // before any connection is tried. Only when all three pass is an empty endian setting
        // filled with the little-endian default, and that default is stored back into the project.
        if (callback == null)
        {
            throw new ArgumentNullException(nameof(callback));
        }

        if (string.IsNullOrEmpty(_project.FlowLineDeviceIp))
        {
            throw new Exception("【流水线】PLC IP 未指定");
        }
        else if (!IPAddress.TryParse(_project.FlowLineDeviceIp, out _))
        {
            throw new Exception("【流水线】PLC IP 无效");
        }
        else if (_project.FlowLineDevicePort < 1 || _project.FlowLineDevicePort > 65535)
        {
            throw new Exception("【流水线】PLC 端口无效");
        }
        else if (string.IsNullOrEmpty(_project.FlowLineEndianType))
        {
            _project.FlowLineEndianType = $"{WellaVia.Utilities.ComTypes.EndianType.DcbaLittleEndian}";
        }

        // The options are rebuilt from the current project on every call, so a project update
        // takes effect on the next read or write. Enum.Parse throws for endian text that names no
        // EndianType member; the wrappers below turn that into a failed result.
        var con = new WellaVia.Cores.ConnectionOptions
        {
            EndianType = (WellaVia.Utilities.ComTypes.EndianType)Enum.Parse(
                typeof(WellaVia.Utilities.ComTypes.EndianType), _project.FlowLineEndianType),
            Ip = _project.FlowLineDeviceIp,
            Port = _project.FlowLineDevicePort,
            PlcName = _project.FlowLineDeviceName ?? "无",
            FirstAddress = _project.FlowLineAddrOffset,
            StringReverse = _project.ReverseString,
            ModbusReadFunc = EapConfig.FlowLineReadFunc,
            ModbusWriteFunc = EapConfig.FlowLineWriteFunc
        };

        // Each call logs the full connection options as JSON, so every heartbeat, poll, barcode
        // and feedback access adds one log entry.
        Apewer.Logger.Write(nameof(FlowLineManager), nameof(WellaVia.Cores.ConnectionOptions), Apewer.Json.From(con, false, -1, false).ToString());

        // The lock is static and is held through service creation, connect, the callback and
        // disconnect. The poll loop, the feedback handler and the count-trigger handler therefore
        // never talk to the PLC at the same moment; each waits for the other's whole call to
        // finish.
        lock (_lock)
        {
            string deviceTypeText = _project.FlowLineDeviceType;
            string deviceName = _project.FlowLineDeviceName;

            // Both settings are required. GetProtocolType matches the name against enum field
            // descriptions.
            if (string.IsNullOrEmpty(deviceTypeText) || string.IsNullOrEmpty(deviceName))
            {
                // Nothing is created or connected without both settings. The exception reaches the
                // wrapper's catch like every other error here.
                throw new Exception("未配置 PLC 通讯协议。");
            }

            // Enum.Parse throws when the device type text names no DeviceType member; that
            // exception leaves the lock and reaches the caller's catch.
            var deviceType = (WellaVia.Utilities.ComTypes.DeviceType)
                Enum.Parse(typeof(WellaVia.Utilities.ComTypes.DeviceType), deviceTypeText);

            // GetProtocolType returns null when no protocol matches, and that null is what
            // CreateService receives.
            var commServiceResult = WellaVia.Cores.CommServiceFactory.CreateService(GetProtocolType(deviceType, deviceName));
            // A failed factory result is turned into an exception carrying its message, so the
            // caller sees it as a failed result with that text.
            if (!commServiceResult.IsSuccess)
            {
                throw new Exception(commServiceResult.Message);
            }

            var commService = commServiceResult.Content;

            // A fresh service is created, connected, used once, then disconnected and disposed in
            // the finally, even when Connect fails or the callback throws. Nothing is reused
            // between calls, so a read followed by a write, as in the heartbeat, opens two
            // separate connections.
            try
            {
                var connectResult = commService.Connect(con);
                if (!connectResult.IsSuccess)
                {
                    throw new Exception(connectResult.Message);
                }

                // The callback's own result object, whether it reports success or not, is what the
                // caller receives; only thrown exceptions are converted into failures, and that
                // happens in the wrappers below.
                return callback.Invoke(commService);
            }
            finally
            {
                commService.Disconnect();
                commService.Dispose();
            }
        }
    }

    /// <summary>
    /// 通讯服务读取数据
    /// </summary>
    private WellaVia.Utilities.Results.PrirelinResult<short> CommServiceReadInt16(string address)
    {
        // Any exception from validation, protocol lookup or connecting becomes a failed result
        // carrying the exception message. Callers only need to check IsSuccess and never need
        // their own try block for PLC errors.
        try
        {
            return UseCommService(comm => comm.ReadInt16(address))!;
        }
        catch (Exception ex)
        {
            return new WellaVia.Utilities.Results.PrirelinResult<short>(false, ex.Message);
        }
    }

    /// <summary>
    /// 通讯服务读取字符串
    /// </summary>
    private WellaVia.Utilities.Results.PrirelinResult<string> CommServiceReadString(string address, int length)
    {
        try
        {
            // Same wrapping as the Int16 read. The length is passed to the service as ushort.
            return UseCommService(comm => comm.ReadString(address, (ushort)length))!;
        }
        catch (Exception ex)
        {
            return new WellaVia.Utilities.Results.PrirelinResult<string>(false, ex.Message);
        }
    }

    /// <summary>
    /// 通讯服务写入
    /// </summary>
    private WellaVia.Utilities.Results.PrirelinResult CommServiceWrite(string address, short value)
    {
        try
        {
            // Writes one 16-bit value. Failures, including connection errors, come back as a
            // failed result with the message instead of an exception.
            return UseCommService(comm => comm.Write(address, value))!;
        }
        catch (Exception ex)
        {
            return new WellaVia.Utilities.Results.PrirelinResult(false, ex.Message);
        }
    }
    #endregion
    /// <summary>
    /// 临时条码
    /// </summary>
    string _tempBarcode = string.Empty;

    /// <summary>
    /// 流程上下文
    /// </summary>
    private readonly Application.Share.Models.ProcessContext _context = new Application.Share.Models.ProcessContext();

    /// <summary>
    /// 子档位信息缓存
    /// </summary>
    List<Application.FlowLine.Models.VirInfo> _virCache = new();

    /// <summary>
    /// 是否需要清线
    /// </summary>
    private bool _clearLineFlag = false;

    /// <summary>
    /// Line-state store that is used in both directions when BarcodeCheckFlag is set: the poll loop
    /// reads the in-position flag from it, and a successful feedback stores false into it.
    /// </summary>
    readonly Application.FlowLine.Interfaces.ILineStateService _lineStateService;
    /// <summary>
    /// The project is loaded before the subscriptions that read it. The clear-line subscription
    /// depends on the QueueGradingEnabled value of the project loaded here; if no project is loaded
    /// yet, or the setting changes later, that subscription is never added afterwards.
    /// </summary>
    public FlowLineManager(Application.FlowLine.Interfaces.ILineStateService lineStateService)
    {
        _lineStateService = lineStateService;

        // This call must come before the QueueGradingEnabled check below and before the loop
        // starts, because both read _project.
        UpdateProject();
        // Each project update reloads _project. Once the trays are set up, it leaves the tray list
        // as it was; see UpdateProject.
        Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.UpdateProjectEvent>().Subscribe(() =>
        {
            UpdateProject();
        });
        if (_project != null && _project.QueueGradingEnabled)
        {
            Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.ClearLineEvent>().Subscribe(res =>
            {
                _clearLineFlag = res;
            });
        }
        // StartTask builds and starts a new loop task through the _flowLineTask getter. Calling it
        // again would start a second loop that shares the same fields and flags.
        StartTask();

        // Cancels the static token source. The loop checks it on every pass and passes it to its
        // waits, so the loop stops after its current step.
        Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.CloseAppEvent>().Subscribe(res =>
        {
            CancelTask();
        });

        // The flag only gates automatic starts on a new in-position edge. Manual triggers and
        // manual grading run whatever its value.
        Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.WorkControlEvent>().Subscribe(flag =>
        {
            WorkControlFlag = flag;
            Application.Share.Loggers.LoggerService.LoggerInfo($"【工作控制】分档流程控制为【{(WorkControlFlag ? "工作状态" : "停止状态")}】", null, $".ctor", $"【WorkControl】Grading control now is【{(WorkControlFlag ? "Working" : "Stop")}】");
        });

        // The filter lets only ManualTriggerProcess events through. The handler just sets the
        // flag; the loop clears it and reads the barcode on its next pass that has no new arrival
        // edge.
        Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.ProcessEvent>().Subscribe(ctx =>
        {
            _triggerFlow = true;
        }, arg =>
        {
            return arg.CurrentEvent == Application.Share.Types.ProcessEventType.ManualTriggerProcess;
        });

        // The event payload is the tray number. The flag and the number are read, and the flag is
        // cleared, by the loop.
        Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.ManulGradingEvent>().Subscribe((ctx) =>
        {
            _manualGrading = true;
            ManualGradingTrayNo = ctx;
        });

        // This handler runs on the publisher's thread; the lock keeps it from overlapping the report
        // the loop makes on every pass.
        Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.TriggerCountEvent>().Subscribe(() =>
        {
            lock (_context) ReportFlowLineModulesInfo();
        });

        // The filter below limits this handler to FeedbackProcess events. The handler is async, so
        // it runs alongside the poll loop. It works on a deep copy, so later changes the loop
        // makes to its own context do not alter the values being written.
        Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.ProcessEvent>().Subscribe(async (ctx) =>
        {
            var context = ctx.DeepCopy();
            try
            {
                // Without a project nothing is written and no next step is published for this
                // module.
                if (_project == null)
                {
                    Application.Share.Loggers.LoggerService.LoggerInfo("【反馈数据】未配置项目", context.Barcode, ".ctor", $"【Feedback】no project configured");
                    return;
                }

                // Starts true and is ANDed with every write result across all attempts, so it
                // stays true only when each write made succeeded. Read-back mismatches alone do
                // not change it.
                bool actualResult = true;

                // Both settings get a floor. A count of 0 or 1 gives one attempt, and 3 gives
                // three. A delay of 50 ms becomes 100 ms, while 500 stays 500. These values apply
                // to every write loop below.
                uint writeCount = _project.DataWriteFailedCount <= 1 ? 1 : _project.DataWriteFailedCount;
                uint writeDelayMs = _project.DataWriteFailedDelayMs <= 100 ? 100 : _project.DataWriteFailedDelayMs;

                //虚拟号放行反馈写入
                if (_project.VirIdEnabled)
                {
                    // Each attempt writes the value, waits 10 ms and reads it back. A matching
                    // read ends the loop; otherwise the attempt waits and the next one writes
                    // again. Exceptions inside an attempt are swallowed without touching
                    // actualResult, and the next attempt runs.
                    for (int i = 0; i < writeCount; i++)
                    {
                        // A missing address returns from the whole handler. Neither the release
                        // signal nor the next process event is published for this module.
                        if (string.IsNullOrEmpty(_project.FLVirIdAddr))
                        {
                            Application.Share.Loggers.LoggerService.LoggerInfo("【反馈数据】未配置虚拟号地址", context.Barcode, ".ctor", $"【Feedback】No vidtual no address configured");
                            return;
                        }

                        try
                        {
                            // The return value is not used; the write below is attempted either
                            // way.
                            AssertPlcConnection();

                            var virWriteResult = CommServiceWrite(_project.FLVirIdAddr, (short)context.VirtualId);

                            Share.Loggers.LoggerService.LoggerInfo($"【反馈数据写入】【{i + 1}】虚拟号地址【{_project.FLVirIdAddr}】,值【{context.VirtualId}】，结果:{(virWriteResult.IsSuccess ? "成功" : "失败")}",
                                context.Barcode,
                                ".ctor",
                                $"【Feedback】【{i + 1}】VirtualId【{_project.FLVirIdAddr}】,value is【{context.VirtualId}】，result is {(virWriteResult.IsSuccess ? "success" : "failed")}");

                            actualResult &= virWriteResult.IsSuccess;

                            await Task.Delay(10);

                            // With FlowLineIgnoreWritten, the first write ends the loop with no
                            // read-back, whether it succeeded or not. The same rule applies in
                            // every write loop below.
                            if (EapConfig.FlowLineIgnoreWritten)
                            {
                                break;
                            }

                            // The same address is read back over a separate connection to confirm
                            // the PLC holds the written value.
                            var repsone = CommServiceReadInt16(_project.FLVirIdAddr);

                            Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】虚拟号地址【{_project.FLVirIdAddr}】成功，结果:{(repsone.IsSuccess ? "成功" : "失败")}",
                                context.Barcode,
                                ".ctor",
                                $"【Feedback】【{i + 1}】Read virtual id【{_project.FLVirIdAddr}】ok，result:{(repsone.IsSuccess ? "Ok" : "Ng")}");

                            if (repsone.IsSuccess)
                            {
                                short val = repsone.Content;
                                if (val.ToString() == context.VirtualId.ToString())
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】虚拟号地址【{_project.FLVirIdAddr}】成功,值【{val}】相等，写入成功", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read VirtualId address【{_project.FLVirIdAddr}】OK, and same value is【{val}】");
                                    break;
                                }
                                else
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】虚拟号地址【{_project.FLVirIdAddr}】成功,值【{val}】不相等，写入失败", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read VirtualId address【{_project.FLVirIdAddr}】OK, but value is【{val}】 different from target value [{context.VirtualId}]");
                                    await Task.Delay((int)writeDelayMs);
                                }
                            }
                            else
                            {
                                Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】虚拟号地址【{_project.FLVirIdAddr}】失败,原因【{repsone.Message}】，等待{writeDelayMs}毫秒后，将会重新写入数据", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read VirtualId address【{_project.FLVirIdAddr}】 failed for the reason【{repsone.Message}】，and will wait {writeDelayMs} ms，then write data again");
                            }
                            await Task.Delay((int)writeDelayMs);
                        }
                        catch (Exception) { }

                    }

                }

                //档位号写入
                for (int i = 0; i < writeCount; i++)
                {
                    // The tray number is written for every module, unlike the optional blocks
                    // before and after it. A missing address ends the handler, as for the virtual
                    // id. There is no 10 ms pause before the read-back, and exceptions are
                    // swallowed without failing the result.
                    if (string.IsNullOrEmpty(_project.FLTrayNoAddr))
                    {
                        Application.Share.Loggers.LoggerService.LoggerInfo("【反馈数据】未配置档位号地址", context.Barcode, ".ctor", $"【Feedback】Has no TrayNo address configured");
                        return;
                    }

                    try
                    {
                        AssertPlcConnection();

                        var trayNoResult = CommServiceWrite(_project.FLTrayNoAddr.Trim(), (short)context.TrayNo);

                        Share.Loggers.LoggerService.LoggerInfo($"【反馈数据写入】【{i + 1}】档位号地址【{_project.FLTrayNoAddr}】,值【{context.TrayNo}】，结果:{(trayNoResult.IsSuccess ? "成功" : "失败")}",
                            context.Barcode,
                            ".ctor",
                            $"【Feedback】【{i + 1}】Write value【{context.TrayNo}】 to TrayNo address【{_project.FLTrayNoAddr}】 {(trayNoResult.IsSuccess ? "OK" : "NG")}");

                        actualResult &= trayNoResult.IsSuccess;

                        if (EapConfig.FlowLineIgnoreWritten)
                        {
                            break;
                        }

                        var repsone = CommServiceReadInt16(_project.FLTrayNoAddr);
                        Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】档位号地址【{_project.FLTrayNoAddr}】成功，结果:{(repsone.IsSuccess ? "成功" : "失败")}",
                            context.Barcode,
                            ".ctor",
                          $"【Feedback】【{i + 1}】Read trayNo address【{_project.FLTrayNoAddr}】done and the result is {(repsone.IsSuccess ? "OK" : "NG")}");

                        if (repsone.IsSuccess)
                        {
                            short val = repsone.Content;
                            // Compared as numbers here: the read short against the context's
                            // TrayNo.
                            if (val == context.TrayNo)
                            {
                                Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】档位号地址【{_project.FLTrayNoAddr}】成功,值【{val}】相等，写入成功", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read TrayNo address【{_project.FLTrayNoAddr}】with same value【{val}】");
                                break;
                            }
                            else
                            {
                                Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】档位号地址【{_project.FLTrayNoAddr}】成功,值【{val}】不相等，写入失败", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read TrayNo address【{_project.FLTrayNoAddr}】with value {val}】which differed from target value [{context.TrayNo}]");
                                await Task.Delay((int)writeDelayMs);
                            }
                        }
                        else
                        {
                            Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】档位号地址【{_project.FLTrayNoAddr}】失败, 原因【{repsone.Message}】，等待{writeDelayMs}毫秒后，将会重新写入数据", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read TrayNo address【{_project.FLTrayNoAddr}】failed reason is【{repsone.Message}】,so need to wait {writeDelayMs}ms, then write again");
                            await Task.Delay((int)writeDelayMs);
                        }
                    }
                    catch (Exception) { }
                }

                //护角实际值及长度信号
                if (_project.AngleEnabled)
                {
                    // The angle, flip and rotate blocks share one shape. Each is switched on by
                    // its own project flag, parses its value from the context's ingredient text,
                    // and sets actualResult to false when an attempt throws.
                    for (int i = 0; i < writeCount; i++)
                    {
                        // Unlike the checks above, a missing angle address or angle value only
                        // skips the current attempt. Each remaining attempt logs the same message,
                        // actualResult is unchanged, and the handler goes on to the release
                        // signal.
                        if (string.IsNullOrEmpty(_project.FLAngleAddr))
                        {
                            Application.Share.Loggers.LoggerService.LoggerInfo("【反馈数据】未配置护角地址", context.Barcode, ".ctor", $"【Feedback】Has no Corner address configured");
                            continue;
                        }
                        else if (string.IsNullOrEmpty(context.IngredientAngle))
                        {
                            Application.Share.Loggers.LoggerService.LoggerInfo("【反馈数据】护角配方未设置", context.Barcode, ".ctor", $"【Feedback】Has no corner ingredient configured");
                            continue;
                        }
                        try
                        {
                            AssertPlcConnection();

                            // short.Parse throws on text that is not a whole number within short
                            // range. Nothing is written then, the catch fails the feedback, and
                            // every remaining attempt fails the same way.
                            var cornerResult = CommServiceWrite(_project.FLAngleAddr, short.Parse(context.IngredientAngle));

                            Share.Loggers.LoggerService.LoggerInfo($"【反馈数据写入】【{i + 1}】护角地址【{_project.FLAngleAddr}】,值【{context.IngredientAngle}】，结果:{(cornerResult.IsSuccess ? "成功" : "失败")}",
                             context.Barcode,
                            ".ctor",
                            $"【Feedback】【{i + 1}】Write value【{context.IngredientAngle}】 to Corner address【{_project.FLAngleAddr}】 {(cornerResult.IsSuccess ? "OK" : "NG")}");

                            actualResult &= cornerResult.IsSuccess;

                            await Task.Delay(10);

                            if (EapConfig.FlowLineIgnoreWritten)
                            {
                                break;
                            }

                            var repsone = CommServiceReadInt16(_project.FLAngleAddr);
                            Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】护角地址【{_project.FLAngleAddr}】成功，结果:{(repsone.IsSuccess ? "成功" : "失败")}",
                                context.Barcode,
                                ".ctor",
                                $"【Feedback】【{i + 1}】Read Corner address【{_project.FLAngleAddr}】{(repsone.IsSuccess ? "OK" : "NG")}");

                            if (repsone.IsSuccess)
                            {
                                short val = repsone.Content;
                                // Compared as text: the read value's string against the ingredient
                                // string as given. For example, a read of 30 matches the text
                                // "30".
                                if (val.ToString() == context.IngredientAngle)
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】护角地址【{_project.FLAngleAddr}】成功,值【{val}】相等，写入成功", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Corner address【{_project.FLAngleAddr}】with same value 【{val}】");
                                    break;
                                }
                                else
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】护角地址【{_project.FLAngleAddr}】成功,值【{val}】不相等，写入失败", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Corner address【{_project.FLAngleAddr}】with value 【{val}】which differed from target value [{context.IngredientAngle}]");
                                    await Task.Delay((int)writeDelayMs);
                                }
                            }
                            else
                            {
                                Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】护角地址【{_project.FLAngleAddr}】失败,读取的值【{repsone.Content}】不等于要求的【{context.IngredientAngle}】值，等待{writeDelayMs}毫秒后，将会重新写入数据", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Corner address【{_project.FLAngleAddr}】failed reason is【{repsone.Message}】,so need to wait {writeDelayMs}ms, then write again");
                                await Task.Delay((int)writeDelayMs);
                            }
                        }
                        catch (Exception) { actualResult = false; }

                    }
                }

                //翻转实际值及翻转信号
                if (_project.FlipEnabled)
                {
                    // Flip block, following the same rules as the angle block: a missing address
                    // or value skips attempts, and an exception fails the result.
                    for (int i = 0; i < writeCount; i++)
                    {
                        if (string.IsNullOrEmpty(_project.FLFlipAddr))
                        {
                            Application.Share.Loggers.LoggerService.LoggerInfo("【反馈数据】未配置翻转地址", context.Barcode, ".ctor", $"【Feedback】Has no Flip address configured");
                            continue;
                        }
                        else if (string.IsNullOrEmpty(context.IngredientFlip))
                        {
                            Application.Share.Loggers.LoggerService.LoggerInfo("【反馈数据】翻转配方未设置", context.Barcode, ".ctor", $"【Feedback】Has no Flip ingredient configured");
                            continue;
                        }

                        try
                        {
                            AssertPlcConnection();

                            var cornerResult = CommServiceWrite(_project.FLFlipAddr, short.Parse(context.IngredientFlip));

                            Share.Loggers.LoggerService.LoggerInfo($"【反馈数据写入】【{i + 1}】翻转地址【{_project.FLFlipAddr}】,值【{context.IngredientFlip}】，结果:{(cornerResult.IsSuccess ? "成功" : "失败")}",
                                context.Barcode,
                                ".ctor",
                                $"【Feedback】【{i + 1}】Write value【{context.IngredientFlip}】 to Corner address【{_project.FLFlipAddr}】 {(cornerResult.IsSuccess ? "OK" : "NG")}");

                            actualResult &= cornerResult.IsSuccess;

                            await Task.Delay(10);

                            if (EapConfig.FlowLineIgnoreWritten)
                            {
                                break;
                            }

                            var repsone = CommServiceReadInt16(_project.FLFlipAddr);
                            Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】翻转地址【{_project.FLFlipAddr}】成功，结果:{(repsone.IsSuccess ? "成功" : "失败")}",
                                context.Barcode,
                                ".ctor",
                              $"【Feedback】【{i + 1}】Read Flip address【{_project.FLFlipAddr}】{(repsone.IsSuccess ? "OK" : "NG")}");

                            if (repsone.IsSuccess)
                            {
                                short val = repsone.Content;
                                if (val.ToString() == context.IngredientFlip.ToString())
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】翻转地址【{_project.FLFlipAddr}】成功,值【{val}】相等，写入成功", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Flip address【{_project.FLFlipAddr}】with same value 【{val}】");

                                    break;
                                }
                                else
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】翻转地址【{_project.FLFlipAddr}】成功,值【{val}】不相等，写入失败", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Flip address【{_project.FLFlipAddr}】with value 【{val}】which differed from target value [{context.IngredientFlip}]");
                                    await Task.Delay((int)writeDelayMs);
                                }
                            }
                            else
                            {
                                Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】翻转地址【{_project.FLFlipAddr}】失败,原因【{repsone.Message}】，等待{writeDelayMs}毫秒后，将会重新写入数据", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Flip address【{_project.FLFlipAddr}】failed reason is【{repsone.Message}】,so need to wait {writeDelayMs}ms, then write again");
                                await Task.Delay((int)writeDelayMs);
                            }
                        }
                        catch (Exception) { actualResult = false; }


                    }
                }

                //旋转及旋转信号
                if (_project.RotateEnabled)
                {
                    // Rotate block, with the same skip, retry and failure rules as the angle and
                    // flip blocks.
                    for (int i = 0; i < writeCount; i++)
                    {
                        if (string.IsNullOrEmpty(_project.FLRotateAddr))
                        {
                            Application.Share.Loggers.LoggerService.LoggerInfo("【反馈数据】未配置旋转地址", context.Barcode, ".ctor", $"【Feedback】Has no Rotate address configured");
                            continue;
                        }
                        else if (string.IsNullOrEmpty(context.IngredientRotate))
                        {
                            Application.Share.Loggers.LoggerService.LoggerInfo("【反馈数据】旋转配方未设置", context.Barcode, ".ctor", $"【Feedback】Has no Rotate ingredient configured");
                            continue;
                        }

                        try
                        {
                            AssertPlcConnection();

                            var rotateRes =
                            CommServiceWrite(_project.FLRotateAddr, short.Parse(context.IngredientRotate));

                            Share.Loggers.LoggerService.LoggerInfo($"【反馈数据写入】【{i + 1}】旋转地址【{_project.FLRotateAddr}】,值【{context.IngredientRotate}】，结果:{(rotateRes.IsSuccess ? "成功" : "失败")}",
                                context.Barcode,
                                ".ctor",
                                $"【Feedback】【{i + 1}】Write value【{context.IngredientRotate}】 to Corner address【{_project.FLRotateAddr}】 {(rotateRes.IsSuccess ? "OK" : "NG")}");

                            actualResult &= rotateRes.IsSuccess;

                            await Task.Delay(10);

                            if (EapConfig.FlowLineIgnoreWritten)
                            {
                                break;
                            }

                            var repsone = CommServiceReadInt16(_project.FLRotateAddr);

                            Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】旋转地址【{_project.FLRotateAddr}】成功，结果:{(repsone.IsSuccess ? "成功" : "失败")}",
                                context.Barcode,
                                ".ctor",
                                $"【Feedback】【{i + 1}】Write value【{context.IngredientRotate}】 to Corner address【{_project.FLRotateAddr}】 {(rotateRes.IsSuccess ? "OK" : "NG")}");

                            if (repsone.IsSuccess)
                            {
                                short val = repsone.Content;

                                if (val.ToString().Equals(context.IngredientRotate.ToString()))
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】旋转地址【{_project.FLRotateAddr}】成功,值【{val}】相等，写入成功", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Rotate address【{_project.FLRotateAddr}】with same value 【{val}】");
                                    break;
                                }
                                else
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】旋转地址【{_project.FLRotateAddr}】成功,值【{val}】不相等，写入失败", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Rotate address【{_project.FLRotateAddr}】value 【{val}】which differed from target value [{context.IngredientRotate}]");
                                    await Task.Delay((int)writeDelayMs);
                                }
                            }
                            else
                            {
                                Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】旋转地址【{_project.FLRotateAddr}】失败,原因【{repsone.Message}】，等待{writeDelayMs}毫秒后，将会重新写入数据", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Rotate address【{_project.FLRotateAddr}】failed reason is【{repsone.Message}】,so need to wait {writeDelayMs}ms, then write again");
                                await Task.Delay((int)writeDelayMs);
                            }
                        }
                        catch (Exception)
                        {
                            actualResult = false;
                        }
                    }
                }

                //放行信号写入
                if (string.IsNullOrEmpty(_project.FLFeedbackAddr))
                {
                    // Without a release address, the handler returns after writing the other
                    // values. No release state and no UploadCompleteProcess event are published.
                    Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据】未配放行信号地址", context.Barcode, ".ctor", $"【Feedback】Has no Completion address configured");
                    return;
                }
                // The release signal is written last, after all module values, and is always the
                // value 1. It follows the same attempt and read-back rules as the tray number, and
                // its exceptions are swallowed.
                for (int i = 0; i < writeCount; i++)
                {
                    try
                    {
                        AssertPlcConnection();

                        short feedbackValue = 1;
                        var feedbackResult = CommServiceWrite(_project.FLFeedbackAddr, feedbackValue);

                        Share.Loggers.LoggerService.LoggerInfo($"【反馈数据写入】【{i + 1}】放行信号地址【{_project.FLFeedbackAddr}】,值【1】，结果:{(feedbackResult.IsSuccess ? "成功" : "失败")}",
                            context.Barcode,
                            ".ctor",
                            $"【Feedback】【{i + 1}】Write value {feedbackValue} to Completion address result {(feedbackResult.IsSuccess ? "OK" : "NG")}");

                        actualResult &= feedbackResult.IsSuccess;

                        if (EapConfig.FlowLineIgnoreWritten)
                        {
                            break;
                        }

                        var repsone = CommServiceReadInt16(_project.FLFeedbackAddr);

                        Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】放行信号地址【{_project.FLFeedbackAddr}】成功，结果:{(repsone.IsSuccess ? "成功" : "失败")}",
                            context.Barcode,
                            ".ctor",
                           $"【Feedback】【{i + 1}】Read Completion address result {(repsone.IsSuccess ? "OK" : "NG")}");

                        if (repsone.IsSuccess)
                        {
                            short val = repsone.Content;
                            if (val.Equals(feedbackValue))
                            {
                                Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】放行信号地址【{_project.FLFeedbackAddr}】成功,值【{val}】相等，写入成功", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Completion address with same value {val}");
                                break;
                            }
                            else
                            {
                                Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】放行信号地址【{_project.FLFeedbackAddr}】成功,值【{val}】不相等，写入失败", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Completion address value is {val} which differed from target value [{feedbackValue}]");
                                await Task.Delay((int)writeDelayMs);
                            }
                        }
                        else
                        {
                            Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据读取】【{i + 1}】放行信号地址【{_project.FLFeedbackAddr}】写入或读取失败,原因为【{repsone.Message}】不等于写入值:{feedbackValue}，等待{writeDelayMs}毫秒后，将会重新写入数据", context.Barcode, ".ctor", $"【Feedback】【{i + 1}】Read Rotate address【{_project.FLFeedbackAddr}】didn't equal to {feedbackValue}, and the failed reason is【{repsone.Message}】,so need to wait {writeDelayMs}ms, then write again");
                            await Task.Delay((int)writeDelayMs);
                        }
                    }
                    catch (Exception) { }
                }

                // Reflects every write made above. A failed first attempt leaves it false even if
                // a later attempt's read-back matched.
                if (actualResult)
                {
                    //写入反馈信号后，将所有线站信息清除
                    if (_project.BarcodeCheckFlag)
                    {
                        // When BarcodeCheckFlag is set, the poll loop reads in-position from this
                        // same service. Storing false here makes inPosition read 0 there, which re-arms
                        // the edge for the next module.
                        Application.FlowLine.Interfaces.Dtos.LineStateDto stateDto = new(false, string.Empty);
                        // The update's boolean result is only logged; a false value does not
                        // change the release outcome.
                        bool stateres = await _lineStateService.UpdateLineStateAsync(stateDto);
                        Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据】数据库结果: {stateres}", context.Barcode, ".ctor", $"【Feedback】Completion OK");
                    }
                    Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据】成功", context.Barcode, ".ctor", $"【Feedback】Completion OK");
                    // ReleaseModule on the copy travels with the UploadCompleteProcess event
                    // below. It also sets the state published next: "1" for released and "0" for
                    // not.
                    context.ReleaseModule = true;
                }
                else
                {
                    Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据】失败", context.Barcode, ".ctor", $"【Feedback】Completion NG");
                    context.ReleaseModule = false;

                }
                Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.StateEvent>().Publish(new Application.Share.Models.StateEventArg { State = context.ReleaseModule ? "1" : "0", StateName = StateNameType.FLReleaseSign });
                // With FlowLineResetComplete on and an in-position address set, the handler checks
                // once a second until the in-position register no longer reads 1. It then clears
                // the release register, and optionally the angle and flip registers, before the
                // next process is published. Each check opens its own connection.
                if (EapConfig.FlowLineResetComplete && _project.FLInpositionAddr.NotEmpty())
                {
                    Share.Loggers.LoggerService.LoggerInfo("【完成信号复位】等待组件离开", context.Barcode, ".ctor");
                    do
                    {
                        Apewer.RuntimeUtility.Sleep(1000);
                    }
                    while (CommServiceReadInt16(_project.FLInpositionAddr).Content == 1);

                    // The poll loop also calls ResetComplete on every pass that reads 0, so these
                    // zero writes can be repeated from there.
                    ResetComplete();

                    Share.Loggers.LoggerService.LoggerInfo("【完成信号复位】已发送置零命令", context.Barcode, ".ctor");

                }
                //发布信号
                context.SetNextProcess(ProcessEventType.UploadCompleteProcess);
                // The next step is published even when the release failed; UploadCompleteProcess
                // then sees ReleaseModule as false.
                Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Share.Events.ProcessEvent>().Publish(context);
            }
            catch (Exception ex)
            {
                // Exceptions outside the per-attempt catches, such as from the line-state update
                // or the wait loop, end the handler here. They are logged, and no
                // UploadCompleteProcess event is sent.
                Application.Share.Loggers.LoggerService.LoggerInfo($"【反馈数据】出错:{ex.Message}", context.Barcode, ".ctor", $"【Feedback】Completion error: {ex.Message}");
            }
        }, arg =>
        {
            return arg.CurrentEvent == Application.Share.Types.ProcessEventType.FeedbackProcess;
        });


    }

    /// <summary>
    /// 断线重连处理
    /// </summary>
    private bool AssertPlcConnection(bool forceReConnect = false)
    {
        // Returns false only when no project is loaded. Otherwise, while CommServiceIsConnected
        // reports false, it waits in 300 ms steps and rechecks after each step, then waits again
        // before the outer loop rechecks. With CommServiceIsConnected fixed at true as shown, the
        // loop body does not run and the method returns true.
        if (_project == null)
        {
            return false;
        }

        while (!CommServiceIsConnected)
        {
            int errIndex = 0;

            try
            {
                Application.Share.Loggers.LoggerService.LoggerInfo($"【PLC连接】设备掉线, 开始断线重连", string.Empty, $"{nameof(AssertPlcConnection)}", $"【PLC Connection】PLC is disconnected");

                // The step count comes from LayerFailedCount: 0 gives 10 steps of 300 ms, and 3
                // gives 3 steps.
                for (int index = 0; index < (_project.LayerFailedCount == 0 ? 10 : _project.LayerFailedCount); index++)
                {
                    errIndex++;
                    // The waits use the shared token. After CancelTask, Wait throws into the catch
                    // below, and that catch's own wait on the same token throws out of the method.
                    Task.Delay(300, _tokenSource.Token).Wait();
                    if (CommServiceIsConnected)
                    {
                        Application.Share.Loggers.LoggerService.LoggerInfo($"【PLC连接】共等待设备连接时间:{(index + 1)}秒后，设备连接结果为【成功】", string.Empty, $"{nameof(AssertPlcConnection)}", $"【PLC Connection】PLC is connected");
                        break;
                    }
                    else
                    {
                        Application.Share.Loggers.LoggerService.LoggerInfo($"【PLC连接】共等待设备连接时间:{(index + 1)}秒后，设备连接结果为【失败】", string.Empty, $"{nameof(AssertPlcConnection)}", $"【PLC Connection】PLC is disconnected");
                    }
                }

                Application.Share.Loggers.LoggerService.LoggerInfo($"【PLC连接】设备连接[{errIndex}]次后的结果为【{(CommServiceIsConnected ? "成功" : "失败")}】", string.Empty, $"{nameof(AssertPlcConnection)}", $"【PLC Connection】PLC is {(CommServiceIsConnected ? "connected" : "disconnected")}");

                Task.Delay(300, _tokenSource.Token).Wait();
            }
            catch (Exception ex)
            {
                Application.Share.Loggers.LoggerService.LoggerInfo($"【PLC连接】设备连接[{errIndex}]次后的报错:{ex.Message}】", string.Empty, $"{nameof(AssertPlcConnection)}", $"【PLC Connection】[{errIndex}] assert PLC connection state with error message: {ex.Message}");

                Task.Delay(1000, _tokenSource.Token).Wait();
            }
        }

        return CommServiceIsConnected;
    }

    /// <summary>
    /// 上报流水线档位信息
    /// </summary>
    private void ReportFlowLineModulesInfo()
    {
        // Rebuilds _context.VirtualInfos from each position's virtual-id register and fills tray
        // and layer from _virCache or the database. It then refreshes tray counts and publishes
        // both. Callers hold the lock on _context, because the poll loop and the TriggerCountEvent
        // handler both call this method and it clears and refills shared lists.
        try
        {
            if (_project == null)
            {
                return;
            }

            var positions = _project.FlowLinePositions;

            // When FlowLinePositions is null, the virtual-id part is skipped. VirtualInfos then
            // keeps the previous call's entries, which are published again below.
            if (positions != null)
            {
                _context.VirtualInfos.Clear();

                // Cache entries are marked 0 here and set back to 1 when their id is seen in this
                // pass; the pruning after the loop keeps only ids seen now. Example: ids 5 and 7
                // in one pass and only 7 in the next leaves just 7 cached, so a later return of 5
                // queries the database again.
                foreach (var m in _virCache)
                {
                    m.Count = 0;
                }

                foreach (var m in positions)
                {
                    // Positions without a virtual address are left out of VirtualInfos entirely.
                    if (!string.IsNullOrEmpty(m.VirtualAddr))
                    {
                        try
                        {
                            // Each position is a separate PLC connection, and each waits on the
                            // shared lock.
                            var response = CommServiceReadInt16(m.VirtualAddr);

                            if (response.IsSuccess)
                            {
                                short val = response.Content;
                                int virId;
                                if (!int.TryParse(val.ToString(), out virId))
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo($"【流水线】读取【{m.Name}】虚拟号地址【{m.VirtualAddr}】数据为【{val}】转换为数值失败", null, $"{nameof(ReportFlowLineModulesInfo)}", $"【FlowLine】Read VirtualId【{m.Name}】address【{m.VirtualAddr}】data failed for 【{val}】");

                                    AssertPlcConnection();
                                    continue;
                                }


                                // The short read becomes the virtual id, with tray and layer 0
                                // until a lookup fills them.
                                var virTemp = new Application.Share.Models.VirtualInfo()
                                {
                                    Name = m.Name,
                                    VirtualId = int.Parse(val.ToString()),
                                    TrayNo = 0,
                                    Layer = 0,
                                };

                                // Id 0 skips the lookup and is added with tray and layer 0; it is
                                // never cached.
                                if (virTemp.VirtualId != 0)
                                {
                                    // Cache hit: tray and layer come from the cache, and Count 1
                                    // keeps the entry through this pass's pruning.
                                    if (_virCache.FindIndex(m => m.VirId == virTemp.VirtualId) != -1)
                                    {
                                        var item = _virCache.First(m => m.VirId == virTemp.VirtualId);
                                        virTemp.TrayNo = item.TrayNo;
                                        virTemp.Layer = item.Layer;
                                        item.Count = 1;
                                    }
                                    else
                                    {
                                        //数据库查询

                                        var record = Cores.Ioc.PrismProvider.DB.Queryable<Prirelin.Net.Entities.Records.VirtualIdRecord>()
                                           .OrderByDescending(x => x.Id)
                                           .Where(x => x.VirId == virTemp.VirtualId).First();
                                        // The newest record for the id, by descending Id, supplies
                                        // tray and layer. When there is none, the id is still
                                        // cached with 0 and 0, so the database is not queried
                                        // again while the id stays on the line.
                                        if (record != null)
                                        {
                                            virTemp.TrayNo = record.TrayNo;
                                            virTemp.Layer = record.Layer;
                                        }
                                        //缓存
                                        _virCache.Add(new Models.VirInfo() { TrayNo = virTemp.TrayNo, Layer = virTemp.Layer, VirId = virTemp.VirtualId, Count = 1 });
                                    }
                                }

                                // Every successful read adds one entry, including id 0, in the
                                // order of FlowLinePositions.
                                _context.VirtualInfos.Add(virTemp);
                            }
                            else
                            {
                                // A failed read logs the error, and the position is left out of
                                // this pass's list.
                                Application.Share.Loggers.LoggerService.LoggerInfo($"【流水线】读取【{m.Name}】虚拟号地址【{m.VirtualAddr}】失败, 将会重新连接设备", null, $"{nameof(ReportFlowLineModulesInfo)}", $"【FlowLine】Read VirtualId【{m.Name}】address【{m.VirtualAddr}】failed and will reconnect flow line plc");
                                ReConnectHandler(true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Application.Share.Loggers.LoggerService.LoggerInfo(
                                "【流水线】读取流水线虚拟号失败->消息【" + ex.Message + "】", null, $"{nameof(ReportFlowLineModulesInfo)}", "【FlowLine】Read module info failed for the reason 【" + ex.Message + "】");
                            Application.Share.Loggers.LoggerService.LoggerInfo(
                                "【流水线】读取流水线虚拟号失败->StackTrace【" + ex.StackTrace + "】", null, $"{nameof(ReportFlowLineModulesInfo)}", "【FlowLine】Read module info failed for the reason 【" + ex.StackTrace + "】");
                            // Exceptions for one position are logged and the remaining positions
                            // are still read.
                            AssertPlcConnection();
                        }
                    }
                }

                //清除无效的缓存
                _virCache = _virCache.Where(m => m.Count > 0).ToList();
            }
            try
            {
                // No FlowLineNodeEvent is sent when the list is empty.
                if (_context.VirtualInfos != null && _context.VirtualInfos.Count > 0)
                {
                    Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.FlowLineNodeEvent>().Publish(_context.VirtualInfos);
                }
            }
            catch (Exception ex)
            {
                Application.Share.Loggers.LoggerService.LoggerInfo(
                        "【流水线】发送FlowLineNodeEvent任务失败->消息【" + ex.Message + "】", null, $"{nameof(ReportFlowLineModulesInfo)}", "【FlowLine】Read module info failed for the reason 【" + ex.Message + "】");
                Application.Share.Loggers.LoggerService.LoggerInfo(
                    "【流水线】发送FlowLineNodeEvent任务失败->StackTrace【" + ex.StackTrace + "】", null, $"{nameof(ReportFlowLineModulesInfo)}", "【FlowLine】Read module info failed for the reason 【" + ex.StackTrace + "】");
            }

            // Tray counts are read only when neither grading device is enabled. Only GradingTrays
            // that have both count addresses and a TrayInfo slot with the same number are read.
            if (_project.GradingTrays != null)
            {
                if (!_project.GradingDeviceEnabled && !_project.GradingDevice2Enabled)
                {
                    foreach (var tray in _project.GradingTrays)
                    {
                        if (!string.IsNullOrEmpty(tray.ActualCountAddr) && !string.IsNullOrEmpty(tray.MaxCountAddr))
                        {
                            // A tray whose Index has no slot, for example tray Index 12 with 10
                            // slots, is skipped.
                            var item = _context.TrayInfos.FirstOrDefault(m => m.TrayNo == tray.Index);
                            if (item != null)
                            {
                                var actRes = CommServiceReadInt16(tray.ActualCountAddr);
                                var maxRes = CommServiceReadInt16(tray.MaxCountAddr);
                                item.TrayNo = tray.Index;
                                // Both reads must succeed. Otherwise both counts are set to 0
                                // rather than left at their old values.
                                if (actRes.IsSuccess && maxRes.IsSuccess)
                                {
                                    item.ActCount = int.Parse(actRes.Content.ToString());
                                    item.MaxCount = int.Parse(maxRes.Content.ToString());
                                }
                                else
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo("【流水线】读取【" + tray.Name + "】数量信息失败", null, $"{nameof(ReportFlowLineModulesInfo)}", "【FlowLine】Read 【" + tray.Name + "】 quality data failed");
                                    item.ActCount = 0;
                                    item.MaxCount = 0;
                                }
                            }
                        }
                    }
                    // Published on every call in this mode, even when no tray was read. The list
                    // is new but holds the same TrayInfo objects.
                    Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.GradingEvent>().Publish(_context.TrayInfos.ToList());
                }
            }
        }
        catch (Exception ex)
        {
            Application.Share.Loggers.LoggerService.LoggerInfo(
                        "【流水线】读取流水线组件信息失败->消息【" + ex.Message + "】", null, $"{nameof(ReportFlowLineModulesInfo)}", "【FlowLine】Read module info failed for the reason 【" + ex.Message + "】");
            Application.Share.Loggers.LoggerService.LoggerInfo(
                "【流水线】读取流水线组件信息失败->StackTrace【" + ex.StackTrace + "】", null, $"{nameof(ReportFlowLineModulesInfo)}", "【FlowLine】Read module info failed for the reason 【" + ex.StackTrace + "】");
        }
    }

    /// <summary>
    /// Set once the trays are built, so later project updates keep the existing TrayInfo objects
    /// and their counts.
    /// </summary>
    bool _isInit = false;
    public void UpdateProject()
    {
        // Falls back to OnUpdateProject when no project is current. If that also yields null,
        // _project stays null, and the loop and the handlers check for that.
        _project = Share.Prisms.ProjectInfo.Project;
        if (_project == null)
        {
            _project = Share.Prisms.ProjectInfo.OnUpdateProject();
            if (_project == null)
            {
                return;
            }
        }
        // MaxTrays 0 becomes 10 slots numbered 1 to 10; 4 gives slots 1 to 4. The log runs on
        // every update where MaxTrays is 0, because it comes before the _isInit check.
        int maxTrays = _project.MaxTrays;
        if (maxTrays == 0)
        {
            Application.Share.Loggers.LoggerService.LoggerInfo("【流水线】分档机档位数量未配置，临时分配10个档位", null, $"{nameof(UpdateProject)}", "【FlowLine】Grading tray count is empty, so temporary assign 10 to it");
            maxTrays = 10;
        }
        if (_isInit) return;

        //初始化档位数据

        _context.TrayInfos.Clear();
        for (int i = 0; i < maxTrays; i++)
        {
            // Tray numbers start at 1, matching the tray Index lookup in
            // ReportFlowLineModulesInfo.
            _context.TrayInfos.Add(new Share.Models.TrayInfo() { TrayNo = i + 1 });
        }
        _isInit = true;
    }

    /// <summary>
    /// Searches the registered assemblies for the first type carrying DeviceTypeAttribute for
    /// deviceType. It then finds that type's public static field whose Description equals
    /// deviceName exactly, case included, and returns that field's ProtocolTypeAttribute value.
    /// Null comes back when no type, field or attribute matches.
    /// </summary>
    private WellaVia.Utilities.ComTypes.ProtocolType? GetProtocolType(
        WellaVia.Utilities.ComTypes.DeviceType deviceType,
        string deviceName)
    {
        List<System.Reflection.Assembly> list = Cores.Ioc.PrismProvider.Assemblies;
        Type? deviceTypeEnum = null;
        foreach (var assemblie in list)
        {
            // Runs on every PLC call, because UseCommService resolves the protocol each time.
            var types = assemblie.GetTypes()
                .Where(p => p.IsDefined(typeof(WellaVia.Utilities.Attributes.DeviceTypeAttribute)))
                ?.ToArray();
            if (types == null || types.Length <= 0)
            {
                continue;
            }

            // The first assembly that has a type for deviceType decides the result; a later one
            // does not overwrite it.
            deviceTypeEnum ??= types.FirstOrDefault(m => m.GetCustomAttribute<WellaVia.Utilities.Attributes.DeviceTypeAttribute>()!.DeviceType == deviceType);
        }

        var protocol = deviceTypeEnum?.GetFields(BindingFlags.Static | BindingFlags.Public)
            .FirstOrDefault(m => m.IsDefined(typeof(DescriptionAttribute), false) && m.GetCustomAttribute<DescriptionAttribute>()!.Description.Equals(deviceName));

        return protocol?.GetCustomAttribute<WellaVia.Utilities.Attributes.ProtocolTypeAttribute>()?.ProtoclType;
    }

    #region 线程
    /// <summary>
    /// Static, so one cancellation stops the loop of every instance and cannot be undone. After
    /// CancelTask, a newly started loop exits at once.
    /// </summary>
    static CancellationTokenSource _tokenSource = new();

    public void StartTask()
    {
        // Each read of _flowLineTask builds a new task. Start runs its outer part, which only
        // launches the long-running inner loop and returns it without waiting.
        _flowLineTask.Start();
    }
    public void CancelTask()
    {
        // Only requests cancellation; it does not wait for the loop to finish.
        _tokenSource.Cancel();
    }

    /// <summary>
    /// 重新连接处理
    /// </summary>
    private bool ReConnectHandler(bool needReconnect = false)
    {
        if (_project == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 数据写入完成，信号复位
    /// </summary>
    private void ResetComplete()
    {
        // Does nothing unless FlowLineResetComplete is on. When on, it sets the release register
        // to 0, and sets the angle and flip registers to 0 when their own reset settings and
        // addresses are present. Failures are only logged.
        if (EapConfig.FlowLineResetComplete)
        {
            if (_project.FLFeedbackAddr.NotEmpty())
            {
                var res = CommServiceWrite(_project.FLFeedbackAddr, 0);
                if (!res.IsSuccess)
                {
                    Apewer.Logger.Write("FlowLine", "ResetComplete", $"Error", res.Message);
                }
            }

            if (EapConfig.FlowLineResetCorner && _project.FLAngleAddr.NotEmpty())
            {
                var res = CommServiceWrite(_project.FLAngleAddr, 0);
                if (!res.IsSuccess)
                {
                    Apewer.Logger.Write("FlowLine", "ResetCorner", $"Error", res.Message);
                }
            }

            if (EapConfig.FlowLineResetFlip && _project.FLFlipAddr.NotEmpty())
            {
                var res = CommServiceWrite(_project.FLFlipAddr, 0);
                if (!res.IsSuccess)
                {
                    Apewer.Logger.Write("FlowLine", "ResetFlip", $"Error", res.Message);
                }
            }
        }
    }

    /// <summary>
    /// 任务
    /// </summary>
    Task<Task> _flowLineTask
    {
        get
        {
            // Each pass does the following: skip with a 5 s wait if the project or the in-position
            // address is missing; publish the online text; run the heartbeat on schedule; report
            // modules under the lock; act on a new edge, a manual trigger or manual grading; then
            // wait 100 ms. lastInPosition and index live only inside this loop.
            return new Task<Task>(() => Task.Factory.StartNew(() =>
            {
                int lastInPosition = 0;
                long index = 0;
                string? plcCommStateText;
                while (!_tokenSource.Token.IsCancellationRequested)
                {
                    try
                    {
                        if (_project == null)
                        {
                            Application.Share.Loggers.LoggerService.LoggerInfo("【流水线】项目未配置", null, $"{nameof(_flowLineTask)}", "【FlowLine】Project has no configuration");
                            Task.Delay(5000, _tokenSource.Token).Wait();
                            continue;
                        }


                        // A missing in-position address stops everything else, including the
                        // heartbeat and module reports, with a retry every 5 s.
                        if (string.IsNullOrEmpty(_project.FLInpositionAddr))
                        {
                            Task.Delay(5000, _tokenSource.Token).Wait();
                            Application.Share.Loggers.LoggerService.LoggerInfo("【流水线】组件到位信号未配置", null, $"{nameof(_flowLineTask)}", "【FlowLine】Module ready address has no configuration");
                            continue;
                        }

                        // The online text comes from CommServiceIsConnected. The offline text is
                        // published instead when a heartbeat or in-position read fails later in
                        // the pass.
                        plcCommStateText = CommServiceIsConnected ? Cores.Ioc.PrismProvider.LanguageManager["在线"] : Cores.Ioc.PrismProvider.LanguageManager["掉线"];

                        Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.FlowLineDisplayEvent>().Publish(plcCommStateText);

                        #region 心跳信号
                        // The heartbeat runs on every Nth pass, with N = FLHbInterval / 100. An
                        // interval of 1000 gives N 10, about every tenth pass given the 100 ms
                        // wait. Values under 100 give N 0, which means every pass.
                        int plcHbModulus = _project.FLHbInterval / 100;
                        bool plcHbNoLimit = plcHbModulus == 0;
                        // index advances only at the end of a full pass. After a failed heartbeat
                        // read, which continues, the same index passes this check again on the
                        // next pass.
                        if (plcHbNoLimit || index % plcHbModulus == 0)
                        {
                            if (!string.IsNullOrEmpty(_project.FLHbAddr?.Trim()))
                            {
                                var hbRes = CommServiceReadInt16(_project.FLHbAddr);
                                if (!hbRes.IsSuccess)
                                {
                                    Share.Loggers.LoggerService.LoggerInfo($"【流水线】心跳读取【{_project.FLHbAddr}】, 结果失败信息:{hbRes.Message}", null, $"{nameof(_flowLineTask)}", $"【FlowLine】Read HeartBeat address【{_project.FLHbAddr}】failed reason {hbRes.Message}");

                                    plcCommStateText = Cores.Ioc.PrismProvider.LanguageManager["掉线"];
                                    Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Share.Events.FlowLineDisplayEvent>().Publish(plcCommStateText);
                                    // Waits FLHbInterval ms, or 1000 when it is 0. The module
                                    // report and the arrival check are skipped for this pass.
                                    Task.Delay(_project.FLHbInterval == 0 ? 1000 : _project.FLHbInterval, _tokenSource.Token).Wait();
                                    continue;
                                }
                                else
                                {
                                    // The read value is flipped: 1 is written back as 0, and any
                                    // other value, such as 0 or 7, is written as 1. The read and
                                    // the write use two separate connections.
                                    int heartbeat = short.TryParse(hbRes.Content.ToString(), out short res) ? res : 0;
                                    heartbeat = heartbeat == 1 ? 0 : 1;
                                    var hbWriteRes = CommServiceWrite(_project.FLHbAddr, (short)heartbeat);
                                    if (!hbWriteRes.IsSuccess)
                                    {
                                        Share.Loggers.LoggerService.LoggerInfo($"【流水线】心跳写入【{_project.FLHbAddr}】, 结果失败信息:{hbWriteRes.Message}", null, $"{nameof(_flowLineTask)}", $"【FlowLine】Write HeartBeat address【{_project.FLHbAddr}】failed for the reason: {hbWriteRes.Message}");
                                    }
                                }
                            }
                        }

                        #endregion

                        // Uses the same lock as the TriggerCountEvent handler, so two reports
                        // never interleave on _context.
                        lock (_context) ReportFlowLineModulesInfo();

                        // While clear-line is on, reports continue but arrivals are ignored.
                        // lastInPosition is reset to 0 on each such pass, so a module still in
                        // position when clearing ends is seen as a new edge.
                        if (_clearLineFlag)
                        {
                            Share.Loggers.LoggerService.LoggerInfo("【流水线】开始清线，清线结束后，才能继续分档。如果清线后，未工作，需要'手动触发流程'一次", null, $"{nameof(_flowLineTask)}", "【FlowLine】Begin to clear line, and need to wait the process completed, then it;s allowed to start work");
                            Task.Delay(2000, _tokenSource.Token).Wait();
                            lastInPosition = 0;
                            continue;
                        }

                        int inPosition = 0;

                        #region 检测到位信号
                        if (_project.BarcodeCheckFlag)
                        {
                            //通过数据库中读取到位信号-流水线
                            var res = _lineStateService.GetLineStateAsync().GetAwaiter().GetResult();
                            // Missing stored state counts as 0.
                            inPosition = res == null ? 0 : (res.ModuleInPosition ? 1 : 0);
                        }
                        else
                        {
                            // With UseGaltavoArrived, the value comes from GaltaVo.Arrived after
                            // a 200 ms pause instead of from the in-position register.
                            if (EapConfig.UseGaltavoArrived)
                            {
                                System.Threading.Thread.Sleep(200);
                                inPosition = GaltaVo.Arrived();
                            }
                            else
                            {
                                var res = CommServiceReadInt16(_project.FLInpositionAddr);
                                if (!res.IsSuccess)
                                {
                                    Share.Loggers.LoggerService.LoggerInfo($"【流水线】到位信号读取结果失败, 消息:{res.Message}", null, $"{nameof(_flowLineTask)}", $"【FlowLine】Read ready address failed because {res.Message}");
                                    plcCommStateText = Cores.Ioc.PrismProvider.LanguageManager["掉线"];
                                    Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Share.Events.FlowLineDisplayEvent>().Publish(plcCommStateText);
                                    Task.Delay(_project.FLHbInterval == 0 ? 1000 : _project.FLHbInterval, _tokenSource.Token).Wait();
                                    continue;
                                }
                                // Any non-zero register value counts as arrival. A change from 1
                                // to 2 is also a new edge and starts another flow.
                                inPosition = res.Content;
                            }
                        }

                        Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.InPositionDisplayEvent>().Publish(inPosition.ToString());
                        Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Application.Share.Events.StateEvent>().Publish(new Application.Share.Models.StateEventArg { State = inPosition.ToString(), StateName = StateNameType.FLInpositionSgin });
                        // Set on every pass, so it holds the start of the pass that triggered a
                        // flow.
                        _context.StartTime = DateTime.Now;

                        if (inPosition == 1)
                        {
                            // A reading of exactly 1 adds a 200 ms pause before the edge check;
                            // other non-zero values do not.
                            System.Threading.Thread.Sleep(200);
                        }


                        // Every pass that reads 0 calls ResetComplete, which writes zeros only
                        // when FlowLineResetComplete is on.
                        if (inPosition == 0)
                        {
                            ResetComplete();
                        }

                        // With FLFeedbackEnabled, a release register still at 1 after the module
                        // has left is written back to 0 on each pass that reads 0.
                        if (inPosition == 0 && _project.FLFeedbackEnabled)
                        {
                            if (string.IsNullOrEmpty(_project.FLFeedbackAddr))
                            {
                                Application.Share.Loggers.LoggerService.LoggerInfo("【流水线】未配置分类获取信号地址", null, $"{nameof(_flowLineTask)}", $"【FlowLine】Has no Completion address configured");
                            }
                            else
                            {
                                var feedbackRes = CommServiceReadInt16(_project.FLFeedbackAddr);
                                if (feedbackRes.IsSuccess)
                                {
                                    if (feedbackRes.Content.ToString() == "1")
                                    {
                                        short val = 0;
                                        var resetRes = CommServiceWrite(_project.FLFeedbackAddr, val);
                                        Share.Loggers.LoggerService.LoggerInfo($"【分类获取复位】地址【{_project.FLFeedbackAddr}】,复位为【{val}】的结果:{(resetRes.IsSuccess ? "成功" : "失败")}", null, $"{nameof(_flowLineTask)}", $"【FlowLine】Reset value 【{val}】 to address 【{_project.FLFeedbackAddr}】 result {(resetRes.IsSuccess ? "成功" : "失败")}");
                                    }
                                }
                                else
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo("【分类获取】地址【" + _project.FLFeedbackAddr + "】,读取结果失败", null, $"{nameof(_flowLineTask)}", "【FlowLine】Read 【" + _project.FLFeedbackAddr + "】 failed");
                                }
                            }
                        }

                        #endregion

                        //检测条码
                        if (inPosition != 0 && lastInPosition != inPosition)
                        {
                            // When work control is off, the edge is only logged. lastInPosition is
                            // still updated at the end of the pass, so turning work control on
                            // later does not start a flow for a module already in position.
                            if (!WorkControlFlag)
                            {
                                Share.Loggers.LoggerService.LoggerInfo("【流水线】当前分档控制为停止状态，无法进行自动触发分档", null, $"{nameof(_flowLineTask)}", "【FlowLine】Current working state is stop and no further operation is allowed");
                            }
                            else
                            {
                                Share.Loggers.LoggerService.LoggerInfo("【正常流程开始】组件到位----------------", null, $"{nameof(_flowLineTask)}", "【WorkFlow】Started.....................");

                                Share.Loggers.LoggerService.LoggerInfo($"【流水线】到位信号【{_project.FLInpositionAddr}】值为【{inPosition}】，触发流程工作", null, $"{nameof(_flowLineTask)}", $"【FlowLine】Read ready address 【{_project.FLInpositionAddr}】 value 【{inPosition}】, by which the work flow was triggered");
                                if (!_project.ScannerEnabled)
                                {
                                    if (string.IsNullOrEmpty(_project.BarcodeAddress))
                                    {
                                        Application.Share.Loggers.LoggerService.LoggerInfo("【流水线】条码地址为空", null, $"{nameof(_flowLineTask)}", "【FlowLine】Barcode address is empty");
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Up to five reads. A read equal to the previous
                                            // module's barcode is retried after 1 s, but the fifth
                                            // read is accepted even if it is equal. Example: with
                                            // previous "A", reads of "A" then "B" publish "B" on
                                            // the second try; five reads of "A" publish "A" on the
                                            // fifth.
                                            for (int i = 0; i < 5; i++)
                                            {
                                                int retCount = i + 1;
                                                Share.Loggers.LoggerService.LoggerInfo($"【流水线】[{retCount}]开始读取PLC条码【{_project.BarcodeAddress}】数据，读取长度为:{_project.BarcodeLength ?? 1}", null, $"{nameof(_flowLineTask)}", $"【FlowLine】[{retCount}]Start to read PLC barcode address【{_project.BarcodeAddress}】with length {_project.BarcodeLength ?? 1}");

                                                // A missing BarcodeLength reads a length of 1.
                                                var barcodeRes = CommServiceReadString(_project.BarcodeAddress, _project.BarcodeLength ?? 1);
                                                if (barcodeRes.IsSuccess)
                                                {
                                                    _context.Barcode = barcodeRes.Content?.ToString()?.Trim() ?? string.Empty;

                                                    // With no earlier barcode, the duplicate check is
                                                    // skipped.
                                                    if (!string.IsNullOrEmpty(_tempBarcode) && (_context.Barcode == _tempBarcode))
                                                    {
                                                        Application.Share.Loggers.LoggerService.LoggerInfo($"【流水线】[{retCount}]读取条码为{_context.Barcode}, 和上一次组件条码一致，将会重新读取条码", _context.Barcode, $"{nameof(_flowLineTask)}", $"【Feedback】[{retCount}]Barcode content is {_context.Barcode} is the same as last barcode, so it will read again");
                                                        if (5 != retCount)
                                                        {
                                                            Task.Delay(1000, _tokenSource.Token).Wait();
                                                            continue;
                                                        }
                                                    }
                                                    // Holds the last accepted automatic barcode;
                                                    // manual-trigger reads never change it.
                                                    _tempBarcode = _context.Barcode;

                                                    Application.Share.Loggers.LoggerService.LoggerInfo($"【流水线】[{retCount}]读取条码为{_context.Barcode}, 长度为:{_context.Barcode?.Length ?? 0}", _context.Barcode, $"{nameof(_flowLineTask)}", $"【Feedback】[{retCount}]Barcode content is {_context.Barcode} with length {_context.Barcode?.Length ?? 0}");
                                                    Cores.Ioc.PrismProvider.PrcressFlag = true;
                                                    _context.SetNextProcess(ProcessEventType.ReadBarcodeProcess);
                                                    // Adapt publishes a new ProcessContext copy, so the
                                                    // loop can change _context on later passes without
                                                    // altering the event's data.
                                                    Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Share.Events.ProcessEvent>().Publish(_context.Adapt<Share.Models.ProcessContext>());

                                                    break;
                                                }
                                                else
                                                {
                                                    // If all five reads fail, no flow starts for this
                                                    // module. lastInPosition then holds the non-zero value, so a
                                                    // manual trigger, or the signal dropping and rising
                                                    // again, is needed.
                                                    Share.Loggers.LoggerService.LoggerInfo($"【流水线】[{retCount}]读取条码失败, {barcodeRes.Message}", null, $"{nameof(_flowLineTask)}", $"【FlowLine】[{retCount}]Read barcode failed for the reason: {barcodeRes.Message}");
                                                }
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            // Exceptions, including cancellation of the 1 s wait,
                                            // end the retries with a log entry.
                                            Application.Share.Loggers.LoggerService.LoggerInfo("【流水线】读取条码出错, " + ex.Message, null, $"{nameof(_flowLineTask)}", "【FlowLine】Read barcode error:  " + ex.Message);
                                        }


                                    }

                                }
                                else
                                {
                                    // With a scanner, nothing is read from the PLC; the event is
                                    // sent with whatever barcode _context currently holds.
                                    Cores.Ioc.PrismProvider.PrcressFlag = true;
                                    _context.SetNextProcess(ProcessEventType.ReadBarcodeProcess);
                                    Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Share.Events.ProcessEvent>().Publish(_context.Adapt<Share.Models.ProcessContext>());
                                }
                            }
                        }

                        //手动触发控制流程
                        else if (_triggerFlow)
                        {
                            Share.Loggers.LoggerService.LoggerInfo("【手动触发流程开始】----------------", null, $"{nameof(_flowLineTask)}", "【FlowLine】Manual trigger is started ..................");


                            // The flags (this one and the toolbar's) are cleared before processing, so a failure below is not
                            // retried; another ManualTriggerProcess event is needed. Manual
                            // triggers and manual grading are checked only on passes without a new
                            // arrival edge.
                            _triggerFlow = false;
                            Cores.Ioc.PrismProvider.ManulTriggerFlow = false;
                            // With a scanner, ReadBarcodeProcess is published directly. Without a
                            // barcode address, CompletedProcess is published. Otherwise the
                            // barcode is read once, without the duplicate check, and an event is
                            // published only on success.
                            if (_project.ScannerEnabled)
                            {
                                Share.Loggers.LoggerService.LoggerInfo("【流水线】手动触发流程工作", null, $"{nameof(_flowLineTask)}", "【FlowLine】Manual workflow is workding");
                                _context.SetNextProcess(ProcessEventType.ReadBarcodeProcess);
                                Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Share.Events.ProcessEvent>().Publish(_context.Adapt<Share.Models.ProcessContext>());
                            }
                            else if (string.IsNullOrEmpty(_project.BarcodeAddress))
                            {
                                Application.Share.Loggers.LoggerService.LoggerInfo("【流水线】条码地址为空", null, $"{nameof(_flowLineTask)}", "【FlowLine】Barcode address is empty");

                                _context.SetNextProcess(ProcessEventType.CompletedProcess);
                                Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Share.Events.ProcessEvent>().Publish(_context.Adapt<Share.Models.ProcessContext>());
                            }
                            else
                            {
                                try
                                {
                                    Share.Loggers.LoggerService.LoggerInfo($"【流水线】开始读取PLC条码【{_project.BarcodeAddress}】数据，读取长度为:{_project.BarcodeLength ?? 1}", null, $"{nameof(_flowLineTask)}", $"【FlowLine】Read PLC barcode address 【{_project.BarcodeAddress}】 with length {_project.BarcodeLength ?? 1}");

                                    var barcodeRes = CommServiceReadString(_project.BarcodeAddress, _project.BarcodeLength ?? 1);


                                    if (barcodeRes.IsSuccess)
                                    {
                                        _context.Barcode = barcodeRes.Content?.ToString()?.Trim() ?? string.Empty;

                                        Share.Loggers.LoggerService.LoggerInfo($"【流水线】读取条码为{_context.Barcode}, 长度为:{_context.Barcode?.Length ?? 0}", _context.Barcode, $"{nameof(_flowLineTask)}", $"【Feedback】Read barcode value {_context.Barcode} with length {_context.Barcode?.Length ?? 0}");

                                        _context.SetNextProcess(ProcessEventType.ReadBarcodeProcess);
                                        Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Share.Events.ProcessEvent>().Publish(_context.Adapt<Share.Models.ProcessContext>());
                                    }
                                    else
                                    {
                                        Application.Share.Loggers.LoggerService.LoggerInfo("【流水线】读取条码失败, " + barcodeRes.Message, null, $"{nameof(_flowLineTask)}", "【FlowLine】Read barcode failed because " + barcodeRes.Message);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Application.Share.Loggers.LoggerService.LoggerInfo("【流水线】读取条码出错, " + ex.Message, null, $"{nameof(_flowLineTask)}", "【FlowLine】Read barcode error because " + ex.Message);
                                }

                            }

                        }

                        else if (_manualGrading)
                        {
                            // Cleared before use, so one event gives one grading run. The barcode
                            // is set to the localized manual-grading text and the tray to
                            // ManualGradingTrayNo, and GradingProcess is published directly,
                            // skipping the barcode step.
                            _manualGrading = false;
                            Application.Share.Loggers.LoggerService.LoggerInfo($"【流水线】手动分档流程工作，挡位为【{ManualGradingTrayNo}】", null, $"{nameof(_flowLineTask)}", $"【FlowLine】Manual grading to tray no 【{ManualGradingTrayNo}】");

                            _context.Barcode = Cores.Ioc.PrismProvider.LanguageManager["手动分档"];

                            _context.TrayNo = ManualGradingTrayNo;
                            _context.SetNextProcess(ProcessEventType.GradingProcess);
                            Cores.Ioc.PrismProvider.EventAggregator.GetEvent<Share.Events.ProcessEvent>().Publish(_context.Adapt<Share.Models.ProcessContext>());
                        }
                        // The automatic flow starts only on a rising edge. inPosition must be non-zero
                        // and differ from the previous pass's value, which is kept here. A signal
                        // reading 0, 1, 1, 1 starts one flow; 0, 1, 0, 1 starts two. Passes that
                        // leave early with continue do not update this value.
                        lastInPosition = inPosition;
                        // Counts completed passes and only drives the heartbeat schedule.
                        index++;
                    }
                    catch (Exception ex)
                    {
                        // An exception ends the pass without updating lastInPosition or index; the
                        // loop carries on after the 100 ms wait.
                        Share.Loggers.LoggerService.LoggerInfo("【流水线】读取数据出错Message:" + ex.Message, null, $"{nameof(_flowLineTask)}", "【FlowLine】Read data error meassge: " + ex.Message);
                        Share.Loggers.LoggerService.LoggerInfo("【流水线】读取数据出错 StackTrace:" + ex.StackTrace, null, $"{nameof(_flowLineTask)}", "【FlowLine】Read data error StackTrace: " + ex.Message);
                    }
                    try
                    {
                        // After cancellation this Wait throws and the exception is ignored; the
                        // while condition then ends the loop.
                        Task.Delay(100, _tokenSource.Token).Wait();
                    }
                    catch
                    {
                    }
                }
                Share.Loggers.LoggerService.LoggerInfo("【流水线】设备停止工作", null, $"{nameof(_flowLineTask)}", "【FlowLine】PLC stop working");
            }, _tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default));

        }
    }

    /// <summary>
    /// Static, so all PLC calls in the process take turns on it, whatever the instance.
    /// </summary>
    private static object _lock = new object();
    #endregion
}
