/*
 * Drives a barcode-scanning station from a WPF view model. A long-running main task keeps a PLC
 * connection open through ICommService and advances a state machine one step per MainTaskProcess
 * call, from waiting for the in-position signal through barcode capture, MES feedback, release and
 * recording. Barcodes come either from PLC memory or from up to four TCP scanners, each with its
 * own receive loop that hands the first reply after a trigger to the main task through an acquire
 * flag and a BarcodeNCache property. A finished cycle is graded, normally counted in ProCount,
 * saved through IProjectResultService and optionally reported to webhooks. LogInfo is shared by
 * all these threads and writes each message to the logger, the database and the on-screen list.
 * Project settings are loaded in the constructor, on demand and on UpdateProjetEvent, while two
 * timers purge old logs hourly and show the uptime every second.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Prirelin.Wpf.Barcodes.Assets.Consts;
using Prirelin.Wpf.Barcodes.Assets.Enums;
using Prirelin.Wpf.Barcodes.Assets.Helpers;
using Prirelin.Wpf.Barcodes.Domains;
using Prirelin.Wpf.Barcodes.Events;
using Application.Share.Events;
using Prirelin.Wpf.Barcodes.HttpsExtends;
using Cores.Https;
using Cores.Ioc;
using Prirelin.Wpf.Barcodes.Interfaces;
using Application.FlowLine.Interfaces;
using Application.FlowLine.Interfaces.Dtos;
using Prirelin.Wpf.Barcodes.Models;
using Prirelin.Wpf.Barcodes.Sockets;
using WellaVia.Cores;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;
using prirelin.net.vi.interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Mapster;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

namespace Prirelin.Wpf.Barcodes.ViewModels;

/// <summary>
/// Bindable state and commands for the station view. Most setters return early when the value is
/// unchanged and then raise PropertyChanged. Several setters also raise a change for command
/// properties. Each command getter builds a new DelegateCommand, so the view gets a fresh command
/// object whenever it re-reads one after such a notification.
/// </summary>
public class BarcodeViewModel : ObservableObject
{
    private readonly IEventAggregator _ea;
    /// <summary>
    /// There is one client per scanner. The matching receive loop in InitTasks connects and reads
    /// through it, while the scan state in MainTaskProcess and the test command send trigger
    /// commands through it. Each client is therefore used from more than one thread: its receive
    /// loop, the main task and the UI thread.
    /// </summary>
    private readonly ITcpRawClientService _tcpClient1;
    private readonly ITcpRawClientService _tcpClient2;
    private readonly ITcpRawClientService _tcpClient3;
    private readonly ITcpRawClientService _tcpClient4;
    private readonly IHttpApiInvoker _http;
    private readonly IProjectConfigService _projectConfigService;
    private readonly IProjectResultService _proResultService;
    private readonly IProductionCountService _productionCountService;
    private readonly ILogService _logService;
    private readonly ILineStateService _lineStateService;
    private readonly IDialogService _dialogService;
    private readonly ILogger _logger;
    private readonly IConfigurationRoot _configurationRoot;
    /// <summary>
    /// Static, so log writes from every instance of this view model are serialised through the same
    /// lock, not only those from this instance.
    /// </summary>
    private static object _logLock = new();
    /// <summary>
    /// Current step of the cycle. It is read and changed only inside MainTaskProcess on the main
    /// task. An exception leaves it unchanged, so the same state runs again on the next pass of the
    /// main loop.
    /// </summary>
    private EProcessState _curProcessState;
    private Task _mainTask;
    private Task _scanner1Task;
    private Task _scanner2Task;
    private Task _scanner3Task;
    private Task _scanner4Task;
    private S7.Net.Plc? _plc;
    private ICommService? _commService;
    private bool _plcState;
    /// <summary>
    /// Last value read from the in-position address. For a boolean address it is already mapped to
    /// AppConsts.InPostion or AppConsts.OutOfPostion; for a numeric address it holds the raw
    /// register value, with a non-numeric read counted as 0.
    /// </summary>
    private int _scanInposition;
    private int _scanFinish;
    private string _workState = EProcessState.空闲.ToString();
    private bool _isScanner1Alive;
    private string _barcode1Cache = string.Empty;
    private string _barcode1Time  = string.Empty;
    /// <summary>
    /// Handshake with scanner 1's receive loop. The scan state sets it just before sending a
    /// trigger, and the loop clears it when it stores the next reply in Barcode1Cache. The flags
    /// for scanners 2 to 4 follow the same pattern with their own caches.
    /// </summary>
    private bool _acquireBarcode1Flag;
    private bool _isScanner2Alive;
    private string _barcode2Cache = string.Empty;
    private string _barcode2Time  = string.Empty;
    private bool _acquireBarcode2Flag;
    private bool _isScannner3Alive;
    private string _barcode3Cache = string.Empty;
    private string _barcode3Time  = string.Empty;
    private bool _acquireBarcode3Flag;
    private bool _isScannner4Alive;
    private string _barcode4Cache = string.Empty;
    private string _barcode4Time = string.Empty;
    private bool _acquireBarcode4Flag;
    private string _runTime;
    /// <summary>
    /// Previous ScanInposition, kept for edge detection in 到位信号. It starts at 0 and is written only
    /// there. When a cycle returns to 到位信号 it therefore still holds the value read at the start of
    /// that cycle.
    /// </summary>
    private int _lastPosition;
    /// <summary>
    /// Set by TriggerInPositionCommand on the UI thread. The main task consumes it the next time it
    /// runs 到位信号, so a press during a running cycle waits until that cycle has ended and the state
    /// machine is back in 到位信号.
    /// </summary>
    private bool _manualTriggerInposition;
    /// <summary>
    /// Set or cleared by the password dialog of ForceReleaseCommand. While it is set, the scan and
    /// PLC-read states skip their checks and MES is not called. 记录 then leaves the production
    /// counts alone and replaces the saved remark with the forced-release note.
    /// </summary>
    private bool _manualForceRelease;
    /// <summary>
    /// Hourly log purge timer. Keeping the reference in a field keeps the System.Threading.Timer
    /// alive, because a timer with no remaining reference can be garbage collected and stop firing.
    /// </summary>
    private Timer _timer;
    private bool _isShowNgBox;

    /// <summary>
    /// Current project settings. RefrershProjectInfo replaces the whole object, and MainTaskProcess
    /// receives the reference at the start of each step, so a reload mostly takes effect from the
    /// next step. Values written into it during a cycle, such as the scanner timeout and trial
    /// defaults, are not written back to the database here.
    /// </summary>
    public ProjectConfigModel ProjectInfo
    {
        get => _projectInfo;
        set
        {
            if (Equals(_projectInfo, value)) return;
            _projectInfo = value;
            OnPropertyChanged(nameof(RefreshProjectCommand));
            OnPropertyChanged(nameof(TestScanner1Command));
            OnPropertyChanged(nameof(TestScanner2Command));
            OnPropertyChanged(nameof(TestScanner3Command));
            OnPropertyChanged(nameof(TestScanner4Command));
            OnPropertyChanged(nameof(WriteInPositionCommand));
            OnPropertyChanged(nameof(ProjectInfo));
        }
    }

    /// <summary>
    /// Record of the cycle in progress. InitProcess replaces it at the start of each cycle, and the
    /// states fill in its barcodes, lengths, remark and results. 记录 maps it into a ProjectResult
    /// for storage. TestScanner1Command can also write Barcode1 into it between cycles.
    /// </summary>
    public ProjectResultModel WorkRecordReal
    {
        get => _workRecordReal;
        set
        {
            if (Equals(_workRecordReal, value)) return;
            _workRecordReal = value;
            OnPropertyChanged(nameof(TestScanner1Command));
            OnPropertyChanged(nameof(WorkRecordReal));
        }
    }

    /// <summary>
    /// Shared by the main task, the scanner loops and most of their delays. The loops stop checking
    /// for work once it is cancelled, and a delay that observes the token throws when cancellation
    /// happens during the wait.
    /// </summary>
    private CancellationTokenSource _stoppingToken = new CancellationTokenSource();
    private object _lockConmunication = new object();
    private ProjectResultModel _workRecordReal = new ProjectResultModel();
    private ProductionCountModel _proCount = new ProductionCountModel();
    private ProjectConfigModel _projectInfo = new ProjectConfigModel();

    /// <summary>
    /// Stores the services, loads the settings, starts the worker tasks and both timers, and then
    /// loads or creates the production-count row. The order matters: InitTasks reads
    /// ProjectInfo.IsBarcodeInPlc and the ScannerNEnabled flags to decide which scanner loops to
    /// start, so the settings must be loaded first.
    /// </summary>
    public BarcodeViewModel(IEventAggregator ea, ITcpRawClientService tcpClient1, ITcpRawClientService tcpClient2,
        ITcpRawClientService tcpClient3, ITcpRawClientService tcpClient4, IHttpApiInvoker http,
        IProjectConfigService projectConfigService,
        IProjectResultService projectResultService,
        IProductionCountService productionCountService,
        ILogService logService,
        ILineStateService lineStateService,
        IDialogService dialogService, ILogger logger,
        IConfigurationRoot configurationRoot)
    {
        _ea = ea;
        _tcpClient1 = tcpClient1;
        _tcpClient2 = tcpClient2;
        _tcpClient3 = tcpClient3;
        _tcpClient4 = tcpClient4;
        _http = http;
        _projectConfigService = projectConfigService;
        _proResultService = projectResultService;
        _productionCountService = productionCountService;
        _logService = logService;
        _lineStateService = lineStateService;
        _dialogService = dialogService;
        _logger = logger;
        _configurationRoot = configurationRoot;
        // If no configuration row exists, a message box is shown and an empty ProjectConfigModel
        // is used. The main task then throws on the missing PLC IP when it tries to connect, and
        // it retries about every 3 s until settings are saved and reloaded.
        RefrershProjectInfo();
        // The main task starts immediately. It may run its first passes while the rest of the
        // constructor is still loading or creating the production-count row.
        InitTasks();
        // Loads the first page of stored results, because PageIndex still has its initial value of
        // 1 here.
        RefreshRecords(PageIndex);
        //初始化定时器，用于定期执行清除日志操作
        _timer = new Timer(TimerCallback, null, TimeSpan.FromMinutes(1), TimeSpan.FromHours(1));
        // The handler runs on whichever thread publishes the event, and only a true payload
        // triggers a reload. The reload replaces ProjectInfo and the NG-dialog flag. It does not
        // reconnect the PLC, which reconnects only after the link drops. The scanner loops read
        // the new IP and port only at their next reconnect.
        _ea.GetEvent<UpdateProjetEvent>().Subscribe(res =>
        {
            if (!res) return;

            RefrershProjectInfo();
        });
        // A DispatcherTimer ticks on the dispatcher of the thread that created this view model, so
        // RunTime is updated there once per second.
        _timerCount.Tick += _timer_Tick;
        _timerCount.Interval = new TimeSpan(0, 0, 1);
        _timerCount.Start();
        // The first production-count row with Id > 0 is loaded. If none exists, a zeroed row is
        // inserted and the returned entity, including its Id, replaces ProCount so later updates
        // target that row.
        var proCount =  _productionCountService.FindAsync(m => m.Id > 0)
            .GetAwaiter().GetResult();
        if (proCount == null)
        {
            ProCount.ModuleOKCount = 0;
            ProCount.ModuleNGCount = 0;
            ProCount.ModuleCount = 0;
            ProCount.ModuleOkRate = "0%";
            ProCount.RecordTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var addRes = _productionCountService.InsertAsync(ProCount.Adapt<ProductionCount>())
                .GetAwaiter()
                .GetResult();
            // When the insert fails, ProCount keeps the zeroed values set above instead of a
            // stored row, and the error is shown in a message box.
            if (addRes == null)
            {
                System.Windows.MessageBox.Show("生产数据添加失败", "生产数据添加失败提醒");
                return;
            }

            ProCount = addRes.Adapt<ProductionCountModel>();
            return;
        }
        ProCount = proCount.Adapt<ProductionCountModel>();
    }

    private DispatcherTimer _timerCount = new DispatcherTimer();
    private DateTime _startTime = DateTime.Now;

    /// <summary>
    /// Shows the time elapsed since the view model was created. For example, an elapsed 26 h 5 min
    /// 9 s gives Days 1, Hours 2, Minutes 5 and Seconds 9, each followed by its unit label from
    /// LanguageManager and joined with '-'.
    /// </summary>
    private void _timer_Tick(object sender, EventArgs e)
    {
        var ts = DateTime.Now - _startTime;

        RunTime =
            $" {ts.Days}{PrismProvider.LanguageManager["天"]}-{ts.Hours}{PrismProvider.LanguageManager["时"]}-{ts.Minutes}{PrismProvider.LanguageManager["分"]}-{ts.Seconds}{PrismProvider.LanguageManager["秒"]}";
    }

    /// <summary>
    /// Runs on a thread-pool thread, first one minute after construction and then hourly. Its own
    /// LogInfo calls are also written to the log table, so each purge adds a few new entries while
    /// removing old ones.
    /// </summary>
    private void TimerCallback(object state)
    {
        LogInfo($"【日志清除】开始清除日志");
        var saveDays = 0;
        // A missing or non-numeric logSavedDays setting falls back to 7 days.
        var hasSaveDays = int.TryParse(_configurationRoot.GetSection("dbconfig:logSavedDays").Value, out saveDays);
        saveDays = hasSaveDays ? saveDays : AppConsts.DbSavedDays;
        // For example, with logSavedDays set to 30, every log created more than 30 days before
        // this run can be deleted.
        var saveDate = DateTime.Now.AddDays(-saveDays);
        // The timer runs this on a pool thread, where an exception would end the program.
        try
        {
            ClearDate(saveDate);
        }
        catch (Exception e)
        {
            LogInfo($"【日志清除】清除日志出错:" + e.Message);
        }
    }

    /// <summary>
    /// Each call deletes at most `size` logs older than `date`, 10000 by default. The timer runs
    /// this hourly, starting one minute after launch, so a larger backlog is cleared over several
    /// runs.
    /// </summary>
    private void ClearDate(DateTime date, int size = 10000)
    {
        // The inner query selects at most size Ids of logs whose CreateTime is before date, and
        // the delete removes the rows with those Ids. ExecuteCommand returns the number of rows
        // removed, which is the count logged below.
        int delRows = _logService.GetDb().Deleteable<Log>()
            .In(it => it.Id,
                _logService.GetDb().Queryable<Log>().Where(m => m.CreateTime < date).Skip(0).Take(size)
                    .Select(it => it.Id)).ExecuteCommand();
        LogInfo($"【日志清除】清除日志数量:{delRows}条");
    }

    private ObservableCollection<ProjectResultModel> _recordModels = new ObservableCollection<ProjectResultModel>();
    private ObservableCollection<Log> _logList = new ObservableCollection<Log>();
    /// <summary>
    /// When false, LogInfo still writes each message to the logger and the database but no longer
    /// adds it to LogList.
    /// </summary>
    private bool _refreshLogFlag = true;
    /// <summary>
    /// When false, the record list is not reloaded after each cycle. The paging commands still
    /// reload it.
    /// </summary>
    private bool _refreshRecordFlag = true;
    private string _boxControlString = "弹框未开启";

    /// <summary>
    /// Runs one step of the cycle for the current state and sets the next one, and the loop in
    /// InitTasks calls it repeatedly. An exception leaves _curProcessState unchanged and reaches
    /// that loop, which logs it, resets canGo and calls again after about 1 s. A state that keeps
    /// failing, such as one with a missing trigger command, is therefore retried indefinitely.
    /// projectConfig is the object ProjectInfo held at the call, so defaults written into it change
    /// ProjectInfo as well.
    /// </summary>
    private void MainTaskProcess(ProjectConfigModel projectConfig, CancellationToken toekn, ref int canGo)
    {
        // Checked on every pass. A null configuration throws, and the main loop retries after
        // about 1 s.
        if (projectConfig == null) throw new Exception("【主任务】未配置项目信息");

        switch (_curProcessState)
        {
            // From idle the machine always goes to 到位信号 first, so the in-position edge detection
            // below applies to every cycle.
            case EProcessState.空闲:
                // WorkState still shows idle for this pass. 到位信号 updates it after its first read
                // of the in-position address.
                _curProcessState = EProcessState.到位信号;
                WorkState = EProcessState.空闲.ToString();
                break;
            // This state repeats on every pass until a cycle starts. The manual trigger and forced
            // release are checked before any PLC read, so they can start a cycle even when the
            // in-position address is not configured, as long as the PLC is connected.
            case EProcessState.到位信号:
            {
                // A manual trigger starts a cycle without reading the PLC. _lastPosition is not
                // updated on this path, so edge detection continues from the last value that was
                // actually read.
                if (_manualTriggerInposition)
                {
                    // A cycle started by the manual trigger or by forced release leaves canGo
                    // unchanged. When canGo is 0, each of its states is therefore followed by the
                    // 100 ms pause in the main loop, unlike a cycle started by the PLC edge.
                    InitProcess();
                    _manualTriggerInposition = false;
                    // IsBarcodeInPlc decides the path for the whole cycle: reads of PLC memory in
                    // the 读取PLC states, or triggered TCP scanners in the 扫码 states.
                    if (ProjectInfo.IsBarcodeInPlc)
                        _curProcessState = EProcessState.读取PLC条码1;
                    else
                        _curProcessState = EProcessState.扫码1;
                    LogInfo($" ");
                    LogInfo($"【流程开始】{WorkRecordReal.CreatedTime} -------");
                    LogInfo($"【到位信号】-> 手动触发流程");
                    break;
                }

                // A forced release that is armed while waiting starts a cycle straight away. This
                // works because the command that arms it requires ScanInposition to already be 1.
                if (_manualForceRelease)
                {
                    InitProcess();
                    WorkRecordReal.Remark = "手动放行";
                    // Clearing the manual trigger here drops a trigger that was pressed at the
                    // same time, so one arrival starts only one cycle. The remark set above is
                    // replaced when 记录 saves the record under forced release.
                    _manualTriggerInposition = false;
                    if (ProjectInfo.IsBarcodeInPlc)
                        _curProcessState = EProcessState.读取PLC条码1;
                    else
                        _curProcessState = EProcessState.扫码1;
                    LogInfo($" ");
                    LogInfo($"【流程开始】{WorkRecordReal.CreatedTime} -------");
                    LogInfo($"【到位信号】-> 用户手动放行组件");
                    break;
                }

                // Only the PLC path needs the service and an address. A missing address throws on
                // every pass, and the main loop waits about 1 s before each retry.
                if (_commService == null) throw new Exception("【到位信号】-> 采集服务为空");
                if (string.IsNullOrEmpty(ProjectInfo.InpositionAddress))
                    throw new Exception("【到位信号】-> 到位地址为空");

                // A boolean in-position address is read as a coil (Output), and a numeric one as
                // an input register.
                var dataType = ProjectInfo.InpositionAddressIsBool == true ? DataType.Output : DataType.InputRegister;
                // The read result carries IsSuccess, Message and Content. Below, Content is
                // converted with ToString for both boolean and numeric addresses before it is
                // parsed.
                var readRes = _commService!.Read(ProjectInfo.InpositionAddress, dataType);
                if (!readRes.IsSuccess)
                    throw new Exception("【到位信号】-> 读取到位地址" + ProjectInfo.InpositionAddress + "的值失败:" +
                                        readRes.Message);
                if (ProjectInfo.InpositionAddressIsBool == true)
                {
                    // bool.TryParse accepts "True" or "true" in any letter case. Any other text,
                    // or a null Content, counts as out of position.
                    ScanInposition = bool.TryParse(readRes.Content?.ToString(), out var b) && b ? AppConsts.InPostion : AppConsts.OutOfPostion;
                    WorkState = ScanInposition == AppConsts.InPostion ? "组件到位" : "组件未到位";
                }
                else
                {
                    // With a numeric address and no InpositionVal configured, the state waits 5 s
                    // and exits before ScanInposition is compared. The cycle never starts until a
                    // value is configured.
                    if (string.IsNullOrEmpty(ProjectInfo.InpositionVal))
                    {
                        Task.Delay(5000, _stoppingToken.Token).GetAwaiter().GetResult();
                        _curProcessState = EProcessState.到位信号;
                        LogInfo($"【到位信号】到位值为空，请配置到位值");
                        break;
                    }

                    // A non-numeric or null value counts as 0, which is never the in-position
                    // value used to start a cycle.
                    ScanInposition = int.TryParse(readRes.Content?.ToString(), out var candInterPostion)
                        ? candInterPostion
                        : 0;
                    // The display compares against InpositionVal, but the cycle below starts only
                    // when the register reads exactly 1, so an InpositionVal other than "1" can
                    // show "组件到位" without a cycle ever starting.
                    WorkState = ScanInposition.ToString() == ProjectInfo.InpositionVal ? "组件到位" : "组件未到位";
                }

                // Without a release address, ScanFinish stays 0 and the release-reset branch below
                // never runs.
                if (string.IsNullOrEmpty(ProjectInfo.ReleaseAddress))
                {
                    ScanFinish = 0;
                }
                else
                {
                    dataType = ProjectInfo.ReleaseAddressIsBool == true ? DataType.Output : DataType.InputRegister;
                    readRes = _commService!.Read(ProjectInfo.ReleaseAddress, dataType);
                    if (!readRes.IsSuccess)
                        throw new Exception("【到位信号】-> 读取完成信号地址" + ProjectInfo.ReleaseAddress + "的值失败:" +
                                            readRes.Message);

                    // For a boolean address ScanFinish ends up 1 or 0. For a numeric address it
                    // holds the raw register value, with a non-numeric read counted as 0. It is
                    // only compared with > 0.
                    if (ProjectInfo.ReleaseAddressIsBool == true)
                        ScanFinish = bool.TryParse(readRes.Content?.ToString(), out var b) && b ? 1 : 0;
                    else
                        ScanFinish = int.TryParse(readRes.Content?.ToString(), out var i) ? i : 0;
                }

                if (ScanInposition == AppConsts.InPostion)
                {
                    // A cycle starts only on a 0-to-1 transition. A part that stays in position
                    // does not start another cycle after 记录.
                    if (_lastPosition == AppConsts.OutOfPostion)
                    {
                        // canGo 1 makes the main loop skip its 100 ms pause between states while
                        // this cycle runs.
                        canGo = 1; // 有效
                        InitProcess();
                        LogInfo($" ");
                        LogInfo($"【流程开始】{WorkRecordReal.CreatedTime} -------");
                        LogInfo($"【到位信号】-> 到位信号【" + ProjectInfo.InpositionAddress + "】触发，开始流程");
                        if (ProjectInfo.IsBarcodeInPlc)
                            _curProcessState = EProcessState.读取PLC条码1;
                        else
                            _curProcessState = EProcessState.扫码1;
                    }
                }
                else
                {
                    // When the part has left, the release signal is reset after 50 ms, but only if
                    // resetting is configured and the signal is still set.
                    if (ProjectInfo.InpositionReset && ScanFinish > 0 && !string.IsNullOrWhiteSpace(ProjectInfo.ReleaseAddress)) //扫码完成 且需要复位
                    {
                        // This reset runs on every pass while the part is out of position and the
                        // read still shows the release set. The reset write is therefore repeated
                        // until a read shows the signal cleared.
                        Task.Delay(50, _stoppingToken.Token).GetAwaiter().GetResult();
                        if (ProjectInfo.ReleaseAddressIsBool == true)
                            _commService!.Write(ProjectInfo.ReleaseAddress, false);
                        else
                            _commService!.Write(ProjectInfo.ReleaseAddress, (ushort)0);
                    }
                }

                // Worked trace for a boolean address: the reads out, in, in, in start one cycle,
                // on the first in. This state does not run during the cycle, so when the cycle
                // returns here _lastPosition is still in. The part must read out once before the
                // next in can start a new cycle.
                _lastPosition = ScanInposition;
                break;
            }
            // Reads barcode 1 from PLC memory instead of triggering a scanner. The result goes
            // through the same filter, empty check, NG/NR check and length check as the scanner
            // path. Here, though, NG or NR ends the cycle at once rather than causing a rescan,
            // because the read loop stops at the first non-empty value.
            case EProcessState.读取PLC条码1:
            {
                if (string.IsNullOrWhiteSpace(ProjectInfo.Scanner1Address))
                    throw new Exception("【扫码枪1】读取PLC条码1地址为空");
                // The timeout and trial defaults are written back into projectConfig here and in
                // 扫码1. The PLC states for barcode 2, barcode 3 and the security code rely on this
                // having run in the first state of the cycle.
                if (projectConfig.ScannerTimeout <= 0)
                    projectConfig.ScannerTimeout = 100;
                if (projectConfig.ScannerTrial <= 0)
                    projectConfig.ScannerTrial = 1;
                var res = new PrirelinResult<string>();
                // The PLC read loop also runs ScannerTrial+1 times. A failed read waits
                // ScannerTimeout ms and tries again, and so does a read whose string is empty
                // after filtering.
                for (var i = 0; i <= projectConfig.ScannerTrial; i++)
                {
                    // BarcodeString1Length is the string length read from PLC memory, which is
                    // separate from Barcode1Length, the expected barcode length after filtering.
                    res = _commService!.ReadString(ProjectInfo.Scanner1Address, (ushort)ProjectInfo.BarcodeString1Length);
                    if (!res.IsSuccess)
                    {
                        LogInfo(
                            $"【扫码枪1】-> 读取PLC条码[{i + 1}]次失败: {res.Message}, 等待{projectConfig.ScannerTimeout}ms后重试");
                        Task.Delay(projectConfig.ScannerTimeout, _stoppingToken.Token).GetAwaiter().GetResult();
                        continue;
                    }

                    // The filter keeps only letters, digits, ':', '_' and '-'. For example, "AB
                    // 12\r\n" becomes "AB12", and that filtered value is what the length check
                    // sees.
                    var barcode = Regex.Replace(res.Content?? string.Empty, "[^a-zA-Z0-9\\:_\\-]", "");
                    // The filter has already removed all whitespace, so Trim changes nothing.
                    // Regex.Replace never returns null, so the null-conditional never takes effect
                    // either.
                    WorkRecordReal.Barcode1 = barcode?.Trim();
                    if (!string.IsNullOrWhiteSpace(WorkRecordReal.Barcode1))
                        break;
                    // A read that succeeds but filters to nothing also uses up an attempt. With
                    // the defaults of 1 trial and 100 ms, that means at most two reads and up to
                    // 200 ms of waiting before the checks below.
                    LogInfo($"【扫码枪1】-> 读取PLC条码[{i + 1}]次失败, 等待{projectConfig.ScannerTimeout}ms后重试");
                    Task.Delay(projectConfig.ScannerTimeout, _stoppingToken.Token).GetAwaiter().GetResult();
                }

                LogInfo($"【扫码枪1】-> 获取条码数据:【{res.Content}】，最终条码:【{WorkRecordReal.Barcode1}】");

                // 手动放行代码    
                if (_manualForceRelease)
                {
                    // Under forced release the read result is ignored and the next enabled PLC
                    // read, or MES, follows. 反馈MES then goes straight to the line-state update
                    // without calling MES.
                    if (projectConfig.Scanner2Enabled)
                        _curProcessState = EProcessState.读取PLC条码2;
                    else if (projectConfig.Scanner3Enabled)
                        _curProcessState = EProcessState.读取PLC条码3;
                    else if (projectConfig.Scanner4Enabled)
                        _curProcessState = EProcessState.读取PLC防伪;
                    else
                        _curProcessState = EProcessState.反馈MES;
                    LogInfo($"【扫码枪1】-> 手动放行扫码1结束");
                    break;
                }

                // res holds the result of the last attempt. A failed final read sends the part to
                // 记录, which skips MES, the line-state update and the release write for this part.
                if (!res.IsSuccess)
                {
                    _curProcessState = EProcessState.记录;
                    LogInfo($"【扫码枪1】-> 读取PLC条码失败: {res.Message}");
                    break;
                }

                if (string.IsNullOrEmpty(WorkRecordReal.Barcode1))
                {
                    _curProcessState = EProcessState.记录;
                    LogInfo($"【扫码枪1】-> 最终数据为空");
                    break;
                }

                // NG or NR read from the PLC ends the cycle here without another read. The saved
                // record then carries that text as barcode 1.
                if (WorkRecordReal.Barcode1.ToLowerInvariant().Equals("ng")
                    || WorkRecordReal.Barcode1.ToLowerInvariant().Equals("nr"))
                {
                    _curProcessState = EProcessState.记录;
                    break;
                }

                // A configured length of 0 disables the length check. Otherwise both the expected
                // and the actual length are stored in the record, whether or not they match.
                if (ProjectInfo.Barcode1Length == 0)
                {
                    LogInfo($"【扫码枪1】-> 最终数据:" + WorkRecordReal.Barcode1 + "，成功!");
                }
                else
                {
                    WorkRecordReal.Barcode1Length = ProjectInfo.Barcode1Length;
                    WorkRecordReal.Barcode1ActLength = WorkRecordReal.Barcode1.Length;
                    if (WorkRecordReal.Barcode1Length != WorkRecordReal.Barcode1ActLength)
                    {
                        WorkRecordReal.Remark = $"扫码枪1长度不合格";
                        _curProcessState = EProcessState.记录;
                        LogInfo(
                            $"【扫码枪1】长度不合格-> 条码:{WorkRecordReal.Barcode1}，长度为[{WorkRecordReal.Barcode1ActLength}], 不符合配置的[{WorkRecordReal.Barcode1Length}]的要求!");
                        // _manualForceRelease already returned above, so this condition is always
                        // true at this point, and a wrong length always ends in 记录.
                        if (!_manualForceRelease) break;
                    }
                    else
                        LogInfo(
                            $"【扫码枪1】长度合格-> 条码:{WorkRecordReal.Barcode1}，长度为[{WorkRecordReal.Barcode1ActLength}], 符合配置的[{WorkRecordReal.Barcode1Length}]的要求!");
                }

                // The next state follows the same order as on the scanner path: barcode 2, barcode
                // 3, the security code, then MES, with disabled scanners skipped.
                if (projectConfig.Scanner2Enabled)
                    _curProcessState = EProcessState.读取PLC条码2;
                else if (projectConfig.Scanner3Enabled)
                    _curProcessState = EProcessState.读取PLC条码3;
                else if (projectConfig.Scanner4Enabled)
                    _curProcessState = EProcessState.读取PLC防伪;
                else
                    _curProcessState = EProcessState.反馈MES;

                LogInfo($"【扫码枪1】-> 最终数据:" + WorkRecordReal.Barcode1 + "，成功!");
                break;
            }
            // Same steps as barcode 1, using Scanner2Address, BarcodeString2Length and
            // Barcode2Length. It is entered only when scanner 2 is enabled, and its choice of next
            // state starts from scanner 3.
            case EProcessState.读取PLC条码2:
            {
                if (string.IsNullOrWhiteSpace(ProjectInfo.Scanner2Address))
                    throw new Exception("【扫码枪2】读取PLC条码2地址为空");

                var res = new PrirelinResult<string>();
                for (var i = 0; i <= projectConfig.ScannerTrial; i++)
                {
                    res = _commService!.ReadString(ProjectInfo.Scanner2Address, (ushort)ProjectInfo.BarcodeString2Length);
                    if (!res.IsSuccess)
                    {
                        LogInfo(
                            $"【扫码枪2】-> 读取PLC条码[{i + 1}]次失败: {res.Message}, 等待{projectConfig.ScannerTimeout}ms后重试");
                        Task.Delay(projectConfig.ScannerTimeout, _stoppingToken.Token).GetAwaiter().GetResult();
                        continue;
                    }

                    var barcode = Regex.Replace(res.Content?? string.Empty, "[^a-zA-Z0-9\\:_\\-]", "");
                    WorkRecordReal.Barcode2 = barcode?.Trim();
                    if (!string.IsNullOrWhiteSpace(WorkRecordReal.Barcode2))
                        break;
                    LogInfo($"【扫码枪2】-> 读取PLC条码[{i + 1}]次失败, 等待{projectConfig.ScannerTimeout}ms后重试");
                    Task.Delay(projectConfig.ScannerTimeout, _stoppingToken.Token).GetAwaiter().GetResult();
                }

                LogInfo($"【扫码枪2】-> 获取条码数据:【{res.Content}】，最终条码:【{WorkRecordReal.Barcode2}】");

                // 手动放行代码    
                if (_manualForceRelease)
                {
                    if (projectConfig.Scanner3Enabled)
                        _curProcessState = EProcessState.读取PLC条码3;
                    else if (projectConfig.Scanner4Enabled)
                        _curProcessState = EProcessState.读取PLC防伪;
                    else
                        _curProcessState = EProcessState.反馈MES;
                    LogInfo($"【扫码枪2】-> 手动放行扫码2结束");
                    break;
                }

                if (!res.IsSuccess)
                {
                    _curProcessState = EProcessState.记录;
                    LogInfo($"【扫码枪2】-> 读取PLC条码失败: {res.Message}");
                    break;
                }

                if (string.IsNullOrEmpty(WorkRecordReal.Barcode2))
                {
                    _curProcessState = EProcessState.记录;
                    LogInfo($"【扫码枪2】-> 最终数据为空");
                    break;
                }

                if (WorkRecordReal.Barcode2.ToLowerInvariant().Equals("ng")
                    || WorkRecordReal.Barcode2.ToLowerInvariant().Equals("nr"))
                {
                    _curProcessState = EProcessState.记录;
                    break;
                }

                if (ProjectInfo.Barcode2Length == 0)
                {
                    LogInfo($"【扫码枪2】-> 最终数据:" + WorkRecordReal.Barcode2 + "，成功!");
                }
                else
                {
                    WorkRecordReal.Barcode2Length = ProjectInfo.Barcode2Length;
                    WorkRecordReal.Barcode2ActLength = WorkRecordReal.Barcode2.Length;
                    if (WorkRecordReal.Barcode2Length != WorkRecordReal.Barcode2ActLength)
                    {
                        WorkRecordReal.Remark = $"扫码枪2长度不合格";
                        _curProcessState = EProcessState.记录;
                        LogInfo(
                            $"【扫码枪2】长度不合格-> 条码:{WorkRecordReal.Barcode2}，长度为[{WorkRecordReal.Barcode2ActLength}], 不符合配置的[{WorkRecordReal.Barcode2Length}]的要求!");
                        if (!_manualForceRelease) break;
                    }
                    else
                        LogInfo(
                            $"【扫码枪2】长度合格-> 条码:{WorkRecordReal.Barcode2}，长度为[{WorkRecordReal.Barcode2ActLength}], 符合配置的[{WorkRecordReal.Barcode2Length}]的要求!");
                }

                if (projectConfig.Scanner3Enabled)
                    _curProcessState = EProcessState.读取PLC条码3;
                else if (projectConfig.Scanner4Enabled)
                    _curProcessState = EProcessState.读取PLC防伪;
                else
                    _curProcessState = EProcessState.反馈MES;
                LogInfo($"【扫码枪2】-> 最终数据:" + WorkRecordReal.Barcode2 + "，成功!");
                break;
            }
            // Same steps for barcode 3, with its own address, string length and expected length.
            // On success it moves to the security code if that scanner is enabled, otherwise to
            // MES.
            case EProcessState.读取PLC条码3:
            {
                if (string.IsNullOrWhiteSpace(ProjectInfo.Scanner3Address))
                    throw new Exception("【扫码枪3】读取PLC条码3地址为空");

                var res =new PrirelinResult<string>();
                for (var i = 0; i <= projectConfig.ScannerTrial; i++)
                {
                    res = _commService.ReadString(ProjectInfo.Scanner3Address, (ushort)ProjectInfo.BarcodeString3Length);
                    if (!res.IsSuccess)
                    {
                        LogInfo(
                            $"【扫码枪3】-> 读取PLC条码[{i + 1}]次失败: {res.Message}, 等待{projectConfig.ScannerTimeout}ms后重试");
                        Task.Delay(projectConfig.ScannerTimeout, _stoppingToken.Token).GetAwaiter().GetResult();
                        continue;
                    }

                    var barcode = Regex.Replace(res.Content?? string.Empty, "[^a-zA-Z0-9\\:_\\-]", "");
                    WorkRecordReal.Barcode3 = barcode?.Trim();
                    if (!string.IsNullOrWhiteSpace(WorkRecordReal.Barcode3))
                        break;
                    LogInfo($"【扫码枪3】-> 读取PLC条码[{i + 1}]次失败, 等待{projectConfig.ScannerTimeout}ms后重试");
                    Task.Delay(projectConfig.ScannerTimeout, _stoppingToken.Token).GetAwaiter().GetResult();
                }

                LogInfo($"【扫码枪3】-> 获取条码数据:【{res.Content}】，最终条码:【{WorkRecordReal.Barcode3}】");

                // 手动放行代码    
                if (_manualForceRelease)
                {
                    if (projectConfig.Scanner4Enabled)
                        _curProcessState = EProcessState.读取PLC防伪;
                    else
                        _curProcessState = EProcessState.反馈MES;
                    LogInfo($"【扫码枪3】-> 手动放行扫码3结束");
                    break;
                }

                if (!res.IsSuccess)
                {
                    _curProcessState = EProcessState.记录;
                    LogInfo($"【扫码枪3】-> 读取PLC条码失败: {res.Message}");
                    break;
                }

                if (string.IsNullOrEmpty(WorkRecordReal.Barcode3))
                {
                    _curProcessState = EProcessState.记录;
                    LogInfo($"【扫码枪3】-> 最终数据为空");
                    break;
                }

                if (WorkRecordReal.Barcode3.ToLowerInvariant().Equals("ng")
                    || WorkRecordReal.Barcode3.ToLowerInvariant().Equals("nr"))
                {
                    _curProcessState = EProcessState.记录;
                    break;
                }

                if (ProjectInfo.Barcode3Length == 0)
                {
                    LogInfo($"【扫码枪3】-> 最终数据:" + WorkRecordReal.Barcode3 + "，成功!");
                }
                else
                {
                    WorkRecordReal.Barcode3Length = ProjectInfo.Barcode3Length;
                    WorkRecordReal.Barcode3ActLength = WorkRecordReal.Barcode3.Length;
                    if (WorkRecordReal.Barcode3Length != WorkRecordReal.Barcode3ActLength)
                    {
                        WorkRecordReal.Remark = $"扫码枪3长度不合格";
                        _curProcessState = EProcessState.记录;
                        LogInfo(
                            $"【扫码枪3】长度不合格-> 条码:{WorkRecordReal.Barcode3}，长度为[{WorkRecordReal.Barcode3ActLength}], 不符合配置的[{WorkRecordReal.Barcode3Length}]的要求!");
                        if (!_manualForceRelease) break;
                    }
                    else
                        LogInfo(
                            $"【扫码枪3】长度合格-> 条码:{WorkRecordReal.Barcode3}，长度为[{WorkRecordReal.Barcode3ActLength}], 符合配置的[{WorkRecordReal.Barcode3Length}]的要求!");
                }

                if (projectConfig.Scanner4Enabled)
                    _curProcessState = EProcessState.读取PLC防伪;
                else
                    _curProcessState = EProcessState.反馈MES;
                LogInfo($"【扫码枪3】-> 最终数据:" + WorkRecordReal.Barcode3 + "，成功!");
                break;
            }
            // Reads the security code from SecurityScannerAddress using BarcodeString4Length and
            // checks it against Barcode4Length. The lengths stored here are the ones the MES check
            // compares later, so leaving the expected length at 0 makes that check pass.
            case EProcessState.读取PLC防伪:
            {
                if (string.IsNullOrWhiteSpace(ProjectInfo.SecurityScannerAddress))
                    throw new Exception("【防伪码】读取PLC防伪码地址为空");

                var res = new PrirelinResult<string>();
                for (var i = 0; i <= projectConfig.ScannerTrial; i++)
                {
                    res = _commService!.ReadString(ProjectInfo.SecurityScannerAddress, (ushort)ProjectInfo.BarcodeString4Length);
                    if (!res.IsSuccess)
                    {
                        LogInfo(
                            $"【防伪码】-> 读取PLC条码[{i + 1}]次失败: {res.Message}, 等待{projectConfig.ScannerTimeout}ms后重试");
                        Task.Delay(projectConfig.ScannerTimeout, _stoppingToken.Token).GetAwaiter().GetResult();
                        continue;
                    }

                    var barcode = Regex.Replace(res.Content?? string.Empty, "[^a-zA-Z0-9\\:_\\-]", "");
                    WorkRecordReal.SecurityBarcode = barcode?.Trim();
                    if (!string.IsNullOrWhiteSpace(WorkRecordReal.SecurityBarcode))
                        break;
                    LogInfo($"【防伪码】-> 读取PLC条码[{i + 1}]次失败, 等待{projectConfig.ScannerTimeout}ms后重试");
                    Task.Delay(projectConfig.ScannerTimeout, _stoppingToken.Token).GetAwaiter().GetResult();
                }

                LogInfo($"【防伪码】-> 获取条码数据:【{res.Content}】，最终条码:【{WorkRecordReal.SecurityBarcode}】");
                // 手动放行代码    
                if (_manualForceRelease)
                {
                    _curProcessState = EProcessState.反馈MES;
                    LogInfo($"【防伪码】-> 手动放行防伪码结束");
                    break;
                }

                if (!res.IsSuccess)
                {
                    _curProcessState = EProcessState.记录;
                    LogInfo($"【防伪码】-> 读取PLC条码失败: {res.Message}");
                    break;
                }

                if (string.IsNullOrEmpty(WorkRecordReal.SecurityBarcode))
                {
                    _curProcessState = EProcessState.记录;
                    LogInfo($"【防伪码】-> 最终数据为空");
                    break;
                }

                if (WorkRecordReal.SecurityBarcode.ToLowerInvariant().Equals("ng")
                    || WorkRecordReal.SecurityBarcode.ToLowerInvariant().Equals("nr"))
                {
                    _curProcessState = EProcessState.记录;
                    break;
                }

                if (ProjectInfo.Barcode4Length == 0)
                {
                    LogInfo($"【防伪码】-> 最终数据:" + WorkRecordReal.SecurityBarcode + "，成功!");
                }
                else
                {
                    WorkRecordReal.SecurityBarcodeLength = ProjectInfo.Barcode4Length;
                    WorkRecordReal.SecurityBarcodeActLength = WorkRecordReal.SecurityBarcode.Length;
                    if (WorkRecordReal.SecurityBarcodeLength != WorkRecordReal.SecurityBarcodeActLength)
                    {
                        WorkRecordReal.Remark = $"防伪码长度不合格";
                        _curProcessState = EProcessState.记录;
                        LogInfo(
                            $"【防伪码】长度不合格-> 条码:{WorkRecordReal.SecurityBarcode}，长度为[{WorkRecordReal.SecurityBarcodeActLength}], 不符合配置的[{WorkRecordReal.SecurityBarcodeLength}]的要求!");
                        if (!_manualForceRelease) break;
                    }
                    else
                        LogInfo(
                            $"【防伪码】长度合格-> 条码:{WorkRecordReal.SecurityBarcode}，长度为[{WorkRecordReal.SecurityBarcodeActLength}], 符合配置的[{WorkRecordReal.SecurityBarcodeLength}]的要求!");
                }

                _curProcessState = EProcessState.反馈MES;
                LogInfo($"【防伪码】-> 最终数据:" + WorkRecordReal.SecurityBarcode + "，成功!");
                break;
            }
            // Triggers scanner 1 over TCP and waits for its receive loop to deliver a reply. An
            // attempt ends early with a usable barcode. An empty reply or a timeout moves on to
            // the next attempt, and a reply of NG or NR triggers a rescan.
            case EProcessState.扫码1:
            {
                WorkState = EProcessState.扫码1.ToString();
                // These defaults are written into projectConfig, which is ProjectInfo, so they
                // stay in effect for the later scan states of this cycle and until the settings
                // are reloaded.
                if (projectConfig.ScannerTimeout <= 0)
                    projectConfig.ScannerTimeout = 100;
                if (projectConfig.ScannerTrial <= 0)
                    projectConfig.ScannerTrial = 1;
                if (string.IsNullOrWhiteSpace(projectConfig.Scanner1TriggerCommand))
                {
                    LogInfo($"【主任务】未配置扫码命令1");
                    throw new Exception("【主任务】未配置扫码命令1");
                }

                // The loop runs ScannerTrial+1 times because of the <=, so the minimum trial value
                // of 1 gives two trigger attempts.
                for (var i = 0; i <= projectConfig.ScannerTrial; i++)
                {
                    // The acquire flag is set and the cache emptied before the trigger is sent, so
                    // a reply that arrives quickly is still caught. The ordering also ensures a
                    // leftover value from a previous cycle is never taken as this cycle's barcode.
                    _acquireBarcode1Flag = true;
                    Barcode1Cache = string.Empty;
                    try
                    {
                        // A send that returns false is logged and followed by a 100 ms pause, but
                        // the attempt still polls for a reply. Only an exception during the send
                        // skips polling and goes straight to the next attempt.
                        if (_tcpClient1.SendMsgAsync(projectConfig.Scanner1TriggerCommand).GetAwaiter()
                            .GetResult())
                            LogInfo($"【扫码枪1】-> 发送触发扫码命令成功");
                        else
                        {
                            LogInfo($"【扫码枪1】-> 发送触发扫码命令失败");
                            Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                        }
                    }
                    catch (Exception e)
                    {
                        // After an exception the acquire flag stays set, so the first reply that
                        // reaches the receive loop later is still kept as Barcode1Cache for the
                        // next attempt to find.
                        LogInfo($"【扫码枪1】-> 发送触发扫码命令出错:" + e.Message);
                        Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                        continue;
                    }

                    var r = 0;
                    // Polling runs in 100 ms ticks. For example, ScannerTimeout 1000 gives
                    // 1000/100+1 = 11 checks, about 1.1 s. The default of 100 gives 2 checks.
                    var max = (projectConfig.ScannerTimeout / 100) + 1;
                    while (r++ < max)
                    {
                        // A reply made only of characters the filter removes, such as a bare line
                        // break, becomes an empty Barcode1 and still ends polling. The check below
                        // then starts the next attempt.
                        if (!string.IsNullOrEmpty(Barcode1Cache))
                        {
                            var barcode = Regex.Replace(Barcode1Cache, "[^a-zA-Z0-9\\:_\\-]", "");
                            WorkRecordReal.Barcode1 = barcode?.Trim();
                            LogInfo(
                                $"【扫码枪1】-> 获取条码数据:【{Barcode1Cache}】，最终条码:【{WorkRecordReal.Barcode1}】");

                            break;
                        }

                        Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                    }

                    // WorkRecordReal.Barcode1 is not cleared between attempts, so a value from an
                    // earlier attempt in the same cycle stays set when a later attempt times out.
                    if (string.IsNullOrEmpty(WorkRecordReal.Barcode1))
                    {
                        LogInfo($"【扫码枪1】-> 获取条码数据为空");
                        continue;
                    }

                    // "ng" and "nr" are compared case-insensitively. Such a reply causes a rescan
                    // rather than being accepted; if it is still the value after the last attempt,
                    // the checks below send the part to 记录.
                    if (WorkRecordReal.Barcode1.ToLowerInvariant().Equals("ng")
                        || WorkRecordReal.Barcode1.ToLowerInvariant().Equals("nr"))
                    {
                        LogInfo($"【扫码枪1】-> 获取条码数据:" + WorkRecordReal.Barcode1 + "，将重新扫码!");
                        // This short pause before a rescan does not observe the stopping token.
                        Task.Delay(10).GetAwaiter().GetResult();
                        continue;
                    }

                    LogInfo($"【扫码枪1】-> 获取条码数据:" + WorkRecordReal.Barcode1 + "，成功!");
                    break;
                }

                // 手动放行代码    
                if (_manualForceRelease)
                {
                    // Under forced release, whatever was read is kept, even nothing, and the
                    // checks below are skipped. The next enabled scanner, or MES, follows.
                    if (projectConfig.Scanner2Enabled)
                        _curProcessState = EProcessState.扫码2;
                    else if (projectConfig.Scanner3Enabled)
                        _curProcessState = EProcessState.扫码3;
                    else if (projectConfig.Scanner4Enabled)
                        _curProcessState = EProcessState.扫防伪码;
                    else
                        _curProcessState = EProcessState.反馈MES;
                    LogInfo($"【扫码枪1】-> 手动放行扫码1结束");
                    break;
                }

                // The checks from here on apply to the value left after the last attempt. An empty
                // value, or NG/NR, ends in 记录 with no MES call and no release write.
                if (string.IsNullOrEmpty(WorkRecordReal.Barcode1))
                {
                    _curProcessState = EProcessState.记录;
                    LogInfo($"【扫码枪1】-> 最终数据为空");
                    break;
                }

                if (WorkRecordReal.Barcode1.ToLowerInvariant().Equals("ng")
                    || WorkRecordReal.Barcode1.ToLowerInvariant().Equals("nr"))
                {
                    _curProcessState = EProcessState.记录;
                    break;
                }

                // A configured length of 0 disables the length check, so Barcode1Length and
                // Barcode1ActLength stay at their defaults in the record.
                if (ProjectInfo.Barcode1Length == 0)
                {
                    LogInfo($"【扫码枪1】-> 最终数据:" + WorkRecordReal.Barcode1 + "，成功!");
                }
                else
                {
                    WorkRecordReal.Barcode1Length = ProjectInfo.Barcode1Length;
                    WorkRecordReal.Barcode1ActLength = WorkRecordReal.Barcode1.Length;
                    if (WorkRecordReal.Barcode1Length != WorkRecordReal.Barcode1ActLength)
                    {
                        WorkRecordReal.Remark = $"扫码枪1长度不合格";
                        _curProcessState = EProcessState.记录;
                        LogInfo(
                            $"【扫码枪1】长度不合格-> 条码:{WorkRecordReal.Barcode1}，长度为[{WorkRecordReal.Barcode1ActLength}], 不符合配置的[{WorkRecordReal.Barcode1Length}]的要求!");
                        break;
                    }

                    LogInfo(
                        $"【扫码枪1】长度合格-> 条码:{WorkRecordReal.Barcode1}，长度为[{WorkRecordReal.Barcode1ActLength}], 符合配置的[{WorkRecordReal.Barcode1Length}]的要求!");
                }

                // The next state is chosen in the order scanner 2, then 3, then the
                // anti-counterfeit scanner, then MES. Disabled scanners are skipped, and each
                // later scan state repeats the same order from its own position.
                if (projectConfig.Scanner2Enabled)
                    _curProcessState = EProcessState.扫码2;
                else if (projectConfig.Scanner3Enabled)
                    _curProcessState = EProcessState.扫码3;
                else if (projectConfig.Scanner4Enabled)
                    _curProcessState = EProcessState.扫防伪码;
                else
                    _curProcessState = EProcessState.反馈MES;
                LogInfo($"【扫码枪1】-> 最终数据:" + WorkRecordReal.Barcode1 + "，成功!");
                break;
            }
            case EProcessState.扫码2:
            {
                WorkState = EProcessState.扫码2.ToString();
                // Each scanner is triggered with its own configured command.
                if (string.IsNullOrWhiteSpace(projectConfig.Scanner2TriggerCommand))
                {
                    LogInfo($"【主任务】未配置扫码命令2");
                    throw new Exception("【主任务】未配置扫码命令2");
                }

                // This state does not set the timeout and trial defaults. It relies on 扫码1 having
                // written them into the configuration earlier in the same cycle, and so do 扫码3 and
                // the security-code scan.
                for (var i = 0; i <= projectConfig.ScannerTrial; i++)
                {
                    _acquireBarcode2Flag = true;
                    Barcode2Cache = string.Empty;
                    try
                    {
                        if (_tcpClient2.SendMsgAsync(projectConfig.Scanner2TriggerCommand).GetAwaiter()
                            .GetResult())
                            LogInfo($"【扫码枪2】-> 发送触发扫码命令成功");
                        else
                        {
                            LogInfo($"【扫码枪2】-> 发送触发扫码命令失败");
                            Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                        }
                    }
                    catch (Exception e)
                    {
                        LogInfo($"【扫码枪2】-> 发送触发扫码命令出错:" + e.Message);
                        Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                        continue;
                    }

                    var r = 0;
                    var max = (projectConfig.ScannerTimeout / 100) + 1;
                    while (r++ < max)
                    {
                        if (!string.IsNullOrEmpty(Barcode2Cache))
                        {
                            var barcode = Regex.Replace(Barcode2Cache, "[^a-zA-Z0-9\\:_\\-]", "");
                            // Regex.Replace never returns null, so Trim is called directly here
                            // without a null check.
                            WorkRecordReal.Barcode2 = barcode.Trim();
                            LogInfo(
                                $"【扫码枪2】-> 获取条码数据:【{Barcode2Cache}】，最终条码:【{WorkRecordReal.Barcode2}】");

                            break;
                        }

                        Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                    }

                    if (string.IsNullOrEmpty(WorkRecordReal.Barcode2))
                    {
                        LogInfo($"【扫码枪2】-> 获取条码数据为空");
                        continue;
                    }

                    if (WorkRecordReal.Barcode2.ToLowerInvariant().Equals("ng") ||
                        WorkRecordReal.Barcode2.ToLowerInvariant().Equals("nr"))
                    {
                        LogInfo($"【扫码枪2】-> 获取条码数据:" + WorkRecordReal.Barcode2 + "，将重新扫码!");
                        Task.Delay(10).GetAwaiter().GetResult();
                        continue;
                    }

                    LogInfo($"【扫码枪2】-> 获取条码数据:" + WorkRecordReal.Barcode2 + "，成功!");
                    break;
                }

                // 手动放行代码    
                if (_manualForceRelease)
                {
                    if (projectConfig.Scanner3Enabled)
                        _curProcessState = EProcessState.扫码3;
                    else if (projectConfig.Scanner4Enabled)
                        _curProcessState = EProcessState.扫防伪码;
                    else
                        _curProcessState = EProcessState.反馈MES;
                    LogInfo($"【扫码枪2】-> 手动放行扫码2结束");
                    break;
                }

                if (string.IsNullOrEmpty(WorkRecordReal.Barcode2))
                {
                    LogInfo($"【扫码枪2】-> 最终数据为空");
                    _curProcessState = EProcessState.记录;
                    break;
                }

                if (WorkRecordReal.Barcode2.ToLowerInvariant().Equals("ng")
                    || WorkRecordReal.Barcode2.ToLowerInvariant().Equals("nr"))
                {
                    _curProcessState = EProcessState.记录;
                    break;
                }

                if (ProjectInfo.Barcode2Length == 0)
                {
                    LogInfo($"【扫码枪2】-> 最终数据:" + WorkRecordReal.Barcode2 + "，成功!");
                }
                else
                {
                    WorkRecordReal.Barcode2Length = ProjectInfo.Barcode2Length;
                    WorkRecordReal.Barcode2ActLength = WorkRecordReal.Barcode2.Length;
                    if (WorkRecordReal.Barcode2Length != WorkRecordReal.Barcode2ActLength)
                    {
                        WorkRecordReal.Remark = $"扫码枪2长度不合格";
                        _curProcessState = EProcessState.记录;
                        LogInfo(
                            $"【扫码枪2】长度不合格-> 条码:{WorkRecordReal.Barcode2}，长度为[{WorkRecordReal.Barcode2ActLength}], 不符合配置的[{WorkRecordReal.Barcode2Length}]的要求!");
                        break;
                    }

                    LogInfo(
                        $"【扫码枪2】长度合格-> 条码:{WorkRecordReal.Barcode2}，长度为[{WorkRecordReal.Barcode2ActLength}], 符合配置的[{WorkRecordReal.Barcode2Length}]的要求!");
                }
                // The next state is scanner 3, then the security-code scan, then MES, taking the
                // first of these that applies given the enabled flags.
                if (projectConfig.Scanner3Enabled)
                    _curProcessState = EProcessState.扫码3;
                else if (projectConfig.Scanner4Enabled)
                    _curProcessState = EProcessState.扫防伪码;
                else
                    _curProcessState = EProcessState.反馈MES;
                LogInfo($"【扫码枪2】-> 最终数据:" + WorkRecordReal.Barcode2 + "，成功!");
                break;
            }
            case EProcessState.扫码3:
            {
                WorkState = EProcessState.扫码3.ToString();
                if (string.IsNullOrWhiteSpace(projectConfig.Scanner3TriggerCommand))
                {
                    LogInfo($"【主任务】未配置扫码命令3");
                    throw new Exception("【主任务】未配置扫码命令3");
                }

                for (var i = 0; i <= projectConfig.ScannerTrial; i++)
                {
                    _acquireBarcode3Flag = true;
                    Barcode3Cache = string.Empty;
                    try
                    {
                        if (_tcpClient3.SendMsgAsync(projectConfig.Scanner3TriggerCommand).GetAwaiter()
                            .GetResult())
                            LogInfo($"【扫码枪3】-> 发送触发扫码命令成功");
                        else
                        {
                            LogInfo($"【扫码枪3】-> 发送触发扫码命令失败");
                            Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                        }
                    }
                    catch (Exception e)
                    {
                        LogInfo($"【扫码枪3】-> 发送触发扫码命令出错:" + e.Message);
                        Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                        continue;
                    }

                    var r = 0;
                    var max = (projectConfig.ScannerTimeout / 100) + 1;
                    while (r++ < max)
                    {
                        if (!string.IsNullOrEmpty(Barcode3Cache))
                        {
                            var barcode = Regex.Replace(Barcode3Cache, "[^a-zA-Z0-9\\:_\\-]", "");
                            WorkRecordReal.Barcode3 = barcode.Trim();
                            LogInfo(
                                $"【扫码枪3】-> 获取条码数据:【{Barcode3Cache}】，最终条码:【{WorkRecordReal.Barcode3}】");

                            break;
                        }

                        Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                    }

                    if (string.IsNullOrEmpty(WorkRecordReal.Barcode3))
                    {
                        LogInfo($"【扫码枪3】-> 获取条码数据为空");
                        continue;
                    }

                    if (WorkRecordReal.Barcode3.ToLowerInvariant().Equals("ng")
                        || WorkRecordReal.Barcode3.ToLowerInvariant().Equals("nr"))
                    {
                        LogInfo($"【扫码枪3】-> 获取条码数据:" + WorkRecordReal.Barcode3 + "，将重新扫码!");
                        Task.Delay(10).GetAwaiter().GetResult();
                        continue;
                    }

                    LogInfo($"【扫码枪3】-> 获取条码数据:" + WorkRecordReal.Barcode3 + "，成功!");
                    break;
                }

                // 手动放行代码    
                if (_manualForceRelease)
                {
                    if (projectConfig.Scanner4Enabled)
                        _curProcessState = EProcessState.扫防伪码;
                    else
                        _curProcessState = EProcessState.反馈MES;
                    LogInfo($"【扫码枪3】-> 手动放行扫码3结束");
                    break;
                }

                if (string.IsNullOrEmpty(WorkRecordReal.Barcode3))
                {
                    LogInfo($"【扫码枪3】-> 最终数据为空");
                    _curProcessState = EProcessState.记录;
                    break;
                }

                if (WorkRecordReal.Barcode3.ToLowerInvariant().Equals("ng")
                    || WorkRecordReal.Barcode3.ToLowerInvariant().Equals("nr"))
                {
                    _curProcessState = EProcessState.记录;
                    break;
                }

                if (ProjectInfo.Barcode3Length == 0)
                {
                    LogInfo($"【扫码枪3】-> 最终数据:" + WorkRecordReal.Barcode3 + "，成功!");
                }
                else
                {
                    WorkRecordReal.Barcode3Length = ProjectInfo.Barcode3Length;
                    WorkRecordReal.Barcode3ActLength = WorkRecordReal.Barcode3.Length;
                    if (WorkRecordReal.Barcode3Length != WorkRecordReal.Barcode3ActLength)
                    {
                        WorkRecordReal.Remark = $"扫码枪3长度不合格";
                        // The Result set here is replaced in 记录 by ValidationResultString, so it
                        // only matters until then.
                        WorkRecordReal.Result = "NG";
                        _curProcessState = EProcessState.记录;
                        LogInfo(
                            $"【扫码枪3】长度不合格-> 条码:{WorkRecordReal.Barcode3}，长度为[{WorkRecordReal.Barcode3ActLength}], 不符合配置的[{WorkRecordReal.Barcode3Length}]的要求!");
                        break;
                    }

                    LogInfo(
                        $"【扫码枪3】长度合格-> 条码:{WorkRecordReal.Barcode3}，长度为[{WorkRecordReal.Barcode3ActLength}], 符合配置的[{WorkRecordReal.Barcode3Length}]的要求!");
                }

                if (projectConfig.Scanner4Enabled)
                    _curProcessState = EProcessState.扫防伪码;
                else
                    _curProcessState = EProcessState.反馈MES;
                LogInfo($"【扫码枪3】-> 最终数据:" + WorkRecordReal.Barcode3 + "，成功!");
                break;
            }
            // Triggers the anti-counterfeit scanner through _tcpClient4 with
            // SecurityScannerTriggerCommand. Its receive loop runs only if Scanner4Enabled was set
            // when the loops were started, otherwise Barcode4Cache never fills.
            case EProcessState.扫防伪码:
            {
                WorkState = EProcessState.扫防伪码.ToString();
                if (string.IsNullOrWhiteSpace(projectConfig.SecurityScannerTriggerCommand))
                {
                    LogInfo($"【主任务】未配置扫码命令4");
                    throw new Exception("【主任务】未配置扫码命令4");
                }

                // Inside this loop, forced release breaks right after polling. That happens before
                // the empty and "ng" checks, so the security code is not retried under forced
                // release.
                for (var i = 0; i <= projectConfig.ScannerTrial; i++)
                {
                    _acquireBarcode4Flag = true;
                    Barcode4Cache = string.Empty;
                    try
                    {
                        if (_tcpClient4.SendMsgAsync(projectConfig.SecurityScannerTriggerCommand).GetAwaiter()
                            .GetResult())
                            LogInfo($"【扫防伪码】-> 发送触发扫码命令成功");
                        else
                        {
                            LogInfo($"【扫防伪码】-> 发送触发扫码命令失败");
                        }

                        // Unlike the other scan states, a successful send here also waits 100 ms
                        // before polling starts.
                        Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                    }
                    catch (Exception e)
                    {
                        LogInfo($"【扫防伪码】-> 发送触发扫码命令出错:" + e.Message);
                        Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                        continue;
                    }

                    var r = 0;
                    var max = (projectConfig.ScannerTimeout / 100) + 1;
                    while (r++ < max)
                    {
                        if (!string.IsNullOrEmpty(Barcode4Cache))
                        {
                            var barcode = Regex.Replace(Barcode4Cache, "[^a-zA-Z0-9\\:_\\-]", "");
                            // Unlike barcodes 1–3, the security code is not trimmed. The regex has
                            // already removed spaces, so the result is the same.
                            WorkRecordReal.SecurityBarcode = barcode;
                            LogInfo(
                                $"【扫防伪码】-> 获取条码数据:【{Barcode4Cache}】，最终条码:【{WorkRecordReal.SecurityBarcode}】");

                            break;
                        }

                        Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                    }

                    // 手动放行代码    
                    if (_manualForceRelease)
                    {
                        _curProcessState = EProcessState.反馈MES;
                        LogInfo($"【防伪码】-> 手动放行防伪码结束");
                        break;
                    }
                    
                    if (string.IsNullOrEmpty(WorkRecordReal.SecurityBarcode))
                    {
                        LogInfo($"【扫防伪码】-> 获取条码数据为空");
                        continue;
                    }

                    if (WorkRecordReal.SecurityBarcode.ToLowerInvariant().Equals("ng")
                        || WorkRecordReal.SecurityBarcode.ToLowerInvariant().Equals("nr"))
                    {
                        LogInfo($"【扫防伪码】-> 获取条码数据:" + WorkRecordReal.SecurityBarcode + "，将重新扫码!");
                        // The pause before a rescan is 100 ms here, not 10 ms, and it also ignores
                        // the stopping token.
                        Task.Delay(100).GetAwaiter().GetResult();
                        continue;
                    }

                    LogInfo($"【扫防伪码】-> 获取条码数据:" + WorkRecordReal.SecurityBarcode + "，成功!");
                    break;
                }

                // 手动放行代码    
                if (_manualForceRelease)
                {
                    _curProcessState = EProcessState.反馈MES;
                    LogInfo($"【防伪码】-> 手动放行防伪码结束");
                    break;
                }
                // This branch handles forced release when every send attempt threw, because the
                // forced-release exit inside the loop is reached only after polling.
                if (string.IsNullOrEmpty(WorkRecordReal.SecurityBarcode))
                {
                    LogInfo($"【扫防伪码】-> 最终数据为空");
                    _curProcessState = EProcessState.记录;
                    break;
                }

                if (WorkRecordReal.SecurityBarcode.ToLowerInvariant().Equals("ng")
                    || WorkRecordReal.SecurityBarcode.ToLowerInvariant().Equals("nr"))
                {
                    _curProcessState = EProcessState.记录;
                    break;
                }

                // With no configured length the flow goes directly to 反馈MES. That case never
                // records an expected or actual length, and the MES check below reads a
                // SecurityBarcodeLength of 0 as passing.
                if (ProjectInfo.Barcode4Length == 0)
                {
                    LogInfo($"【扫防伪码】-> 最终数据:" + WorkRecordReal.SecurityBarcode + "，成功!");
                    _curProcessState = EProcessState.反馈MES;
                    break;
                }

                WorkRecordReal.SecurityBarcodeLength = ProjectInfo.Barcode4Length;

                WorkRecordReal.SecurityBarcodeActLength = WorkRecordReal.SecurityBarcode.Length;
                if (WorkRecordReal.SecurityBarcodeActLength != WorkRecordReal.SecurityBarcodeLength)
                {
                    WorkRecordReal.Remark = $"防伪码长度不合格";
                    // As in 扫码3, this Result is replaced in 记录 by the validation result.
                    WorkRecordReal.Result = "NG";
                    _curProcessState = EProcessState.记录;
                    LogInfo(
                        $"【扫防伪码】长度不合格-> 条码:{WorkRecordReal.SecurityBarcode}，长度为[{WorkRecordReal.SecurityBarcodeActLength}], 不符合配置的[{WorkRecordReal.SecurityBarcodeLength}]的要求!");
                    break;
                }

                LogInfo(
                    $"【扫防伪码】长度合格-> 条码:{WorkRecordReal.SecurityBarcode}，长度为[{WorkRecordReal.SecurityBarcodeActLength}], 符合配置的[{WorkRecordReal.SecurityBarcodeLength}]的要求!");
                _curProcessState = EProcessState.反馈MES;
                break;
            }
            // Builds a request from the current record, posts it to MesUrl, and moves to the
            // line-state update once a non-empty response arrives.
            case EProcessState.反馈MES:
            {
                // Under forced release MES is never called, and the flow goes straight to the
                // line-state update and then to release.
                if (_manualForceRelease)
                {
                    _curProcessState = EProcessState.更新组件状态;
                    break;
                }

                // WorkState changes only on this path. Under forced release the display keeps the
                // previous state text while MES is skipped.
                WorkState = EProcessState.反馈MES.ToString();
                LogInfo($"【反馈MES】开始反馈Mes数据");
                if (string.IsNullOrEmpty(ProjectInfo.MesUrl))
                {
                    throw new Exception("【反馈MES】请求的Url为空");
                }
                
                /*数据校验是否有异常数据*/
                if ("失败" == WorkRecordReal.ValidationResultWithoutMesString(ProjectInfo))
                {
                    // ValidationResultWithoutMesString gives a verdict without the MES result.
                    // When it returns "失败", the MES call is skipped, MesResult is cleared and the
                    // part is recorded without a release write.
                    LogInfo($"【反馈MES】条码数据校验失败，停止放行");
                    WorkRecordReal.MesResult = string.Empty;
                    _curProcessState = EProcessState.记录;
                    break;
                }
                var req = new MesFeedbackReq();
                // The work-station id comes from the project settings. The security code is sent
                // even when scanner 4 is disabled, in which case it holds whatever the record has,
                // often nothing.
                req.wks_id = ProjectInfo.Wks;

                req.SecurityCode = WorkRecordReal.SecurityBarcode;
                // All three serial numbers are always sent, in order, including null entries for
                // disabled scanners. Only the result and defectInfo take the enabled flags into
                // account.
                req.serialNbrs.Add(new SerialNbrs() { serialNbr = WorkRecordReal.Barcode1 });
                req.serialNbrs.Add(new SerialNbrs() { serialNbr = WorkRecordReal.Barcode2 });
                req.serialNbrs.Add(new SerialNbrs() { serialNbr = WorkRecordReal.Barcode3 });

                // Barcode 1 must always be non-blank. Barcodes 2 and 3 are required only when
                // their scanners are enabled.
                var check1 = !string.IsNullOrWhiteSpace(WorkRecordReal.Barcode1);
                var check2 = projectConfig.Scanner2Enabled ? !string.IsNullOrWhiteSpace(WorkRecordReal.Barcode2) : true;
                var check3 = projectConfig.Scanner3Enabled ? !string.IsNullOrWhiteSpace(WorkRecordReal.Barcode3) : true;

                var allScanned = check1 && check2 && check3;
                if (!allScanned)
                    req.defectInfo = "有扫码失败的空条码";
                // When a scanner is enabled its barcode must equal Barcode1 exactly, using an
                // ordinal string comparison. A disabled scanner counts as matching.
                var check_1_2 = projectConfig.Scanner2Enabled ? WorkRecordReal.Barcode1 == WorkRecordReal.Barcode2 : true; //enable true equal false ignore
                var check_1_3 = projectConfig.Scanner3Enabled ? WorkRecordReal.Barcode1 == WorkRecordReal.Barcode3 : true; //enable true equal false ignore
                var allMatch = check_1_2 && check_1_3;
                if (allScanned && !allMatch)
                    req.defectInfo = "扫码成功，但是条码不全部一致";

                var securityCodeOk = projectConfig.Scanner4Enabled
                    ? (WorkRecordReal.SecurityBarcodeLength == 0 || WorkRecordReal.SecurityBarcodeActLength == WorkRecordReal.SecurityBarcodeLength)
                    : true; //enable true equal false ignore
                // The defect messages overwrite each other in this order, so when several checks
                // fail MES receives only the last matching message.
                if (!securityCodeOk)
                    req.defectInfo = "防伪码校验校验失败";

                // Worked example: scanners 1 and 2 are enabled, scanner 4 is disabled, Barcode1 is
                // 'A1' and Barcode2 is 'A2'. allScanned is true and check_1_2 is false, so
                // defectInfo reports the mismatch and the result is NG. With Barcode2 'A1'
                // instead, the result is OK and defectInfo stays unset.
                req.result = allScanned && securityCodeOk && allMatch ? "OK" : "NG";

                LogInfo($"【反馈MES】请求Mes数据:" + JsonConvert.SerializeObject(req));
                // The POST blocks the main task until the invoker returns. The raw response string
                // is logged before it is parsed.
                var resp = _http.InvokePostApi(ProjectInfo.MesUrl, req).GetAwaiter().GetResult();
                LogInfo($"【反馈MES】Mes响应数据:" + resp);
                // An empty MES response leaves _curProcessState at 反馈MES, so the next step posts
                // the same request again and keeps retrying until a response arrives.
                if (!string.IsNullOrEmpty(resp))
                {
                    // A JSON "null" throws here, so the main task logs the exception and the next
                    // step repeats the MES call. The null branch just below is never reached.
                    var serverRsp = JsonConvert.DeserializeObject<MesFeedbackRsp>(resp)
                                    ?? throw new Exception("【反馈MES】Mes响应数据无法序列化");

                    if (serverRsp == null)
                    {
                        WorkRecordReal.Result = "Mes信息获取失败";
                        _curProcessState = EProcessState.记录;
                        break;
                    }

                    if (req.result == "NG")
                    {
                        WorkRecordReal.MesResult = "NG";
                        WorkRecordReal.Remark = string.IsNullOrWhiteSpace(WorkRecordReal.Remark)
                            ? $"条码校验失败"
                            : $";条码校验失败";
                    }

                    // The part continues to the line-state update and release whether MES returns
                    // status 1 or not. A non-1 status only replaces Remark with the MES message
                    // and leaves MesResult unset.
                    if (serverRsp.status == 1)
                    {
                        WorkRecordReal.MesResult = "OK";
                        _curProcessState = EProcessState.更新组件状态;
                        LogInfo($"【反馈MES】成功将放行");
                    }
                    else
                    {
                        WorkRecordReal.Remark = serverRsp.msg;
                        if (_manualForceRelease)
                        {
                            _curProcessState = EProcessState.更新组件状态;
                            LogInfo($"【反馈MES】用户手动放行");
                        }
                        else
                        {
                            _curProcessState = EProcessState.更新组件状态;
                            LogInfo($"【反馈MES】失败");
                        }
                    }
                }

                break;
            }
            // Reports the part to the line-state service with true and Barcode1, passing an empty
            // string when Barcode1 is null. The returned value is only logged and does not change
            // the next state.
            case EProcessState.更新组件状态:
            {
                LogInfo($"【更新组件状态】开始更新档位信号");
                var res = _lineStateService.UpdateLineStateAsync(new LineStateDto(true, WorkRecordReal.Barcode1 ?? string.Empty))
                    .GetAwaiter().GetResult();
                LogInfo($"【更新组件状态】开始更新档位信号结果位:{res}");
                
                // When grading release is enabled the grading program releases the part; 扫描条码组件
                // waits for it to reset the line state.
                _curProcessState = ProjectInfo.IsReleaseByGrading ? EProcessState.扫描条码组件 : EProcessState.放行;
                break;
            }
            case EProcessState.扫描条码组件:
            {
                // Polls the line state. A pass that still shows the module in position waits 100
                // ms and stays in this state. A null state counts as the part having been taken.
                WorkState = EProcessState.扫描条码组件.ToString();
                // The grading program writes ModuleInPosition false once it has taken the part.
                var state = _lineStateService.GetLineStateAsync().GetAwaiter().GetResult();
                if (state != null && state.ModuleInPosition)
                {
                    Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                    break;
                }
                LogInfo($"【分档放行】分档机已取走组件");
                _curProcessState = EProcessState.记录;
                break;
            }
            case EProcessState.放行:
            {
                // Writes the release signal only when a release address is configured. Without
                // one, the part goes straight to 记录 and nothing is written.
                WorkState = EProcessState.放行.ToString();

                if (!string.IsNullOrWhiteSpace(ProjectInfo.ReleaseAddress))
                {
                    var dataType = ProjectInfo.ReleaseAddressIsBool == true ? DataType.Output : DataType.InputRegister;
                    // An integer ReleaseVal that cannot be parsed writes 0. The value is cast to
                    // ushort, so a negative or oversized number wraps, for example -1 becomes
                    // 65535.
                    object writeObj = ProjectInfo.ReleaseAddressIsBool == true ? true :
                        int.TryParse(ProjectInfo.ReleaseVal, out var wv) ? wv : 0;
                    if (ProjectInfo.ReleaseAddressIsBool == true)
                        _commService!.Write(ProjectInfo.ReleaseAddress, true);
                    else
                        _commService!.Write(ProjectInfo.ReleaseAddress, (ushort)(int)writeObj);
                    // The log line reports the intended value. The read-back below shows what the
                    // PLC actually holds after the write.
                    LogInfo($"【放行写入】信号【{ProjectInfo.ReleaseAddress}】成功, 值为:{writeObj}");

                    // The read-back is only logged. Its success or failure does not change the
                    // flow, and the state moves to 记录 either way.
                    var rel = _commService!.Read(ProjectInfo.ReleaseAddress, dataType);
                    if (!rel.IsSuccess)
                        LogInfo($"【放行写入】写入【" + ProjectInfo.ReleaseAddress + "】失败:" + rel.Message);
                    else
                    {
                        LogInfo($"【放行读取】信号【{ProjectInfo.ReleaseAddress}】成功, 值为:{rel.Content}");
                        Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                    }
                }

                _curProcessState = EProcessState.记录;
                break;
            }
            case EProcessState.记录:
            {
                // Grade reported by a webhook. 0 means none, and only a value above 0 changes the
                // saved remark.
                var webhookGrade = 0;

                #region    请求回调地址

                // Every non-empty webhook URL gets {barcode} replaced with Barcode1 and is called
                // with a blocking GET. If a JSON reply has data.position, that value becomes the
                // grade noted in the record remark; each later webhook overwrites it.
                if (Config.OnFinished != null)
                {
                    var barcode = WorkRecordReal?.Barcode1;
                    if (barcode.NotEmpty())
                    {
                        var webhooks = Config.OnFinished.Webhooks;
                        if (webhooks.NotEmpty())
                            foreach (var webhook in webhooks)
                            {
                                if (!webhook.IsEmpty())
                                {
                                    // Every occurrence of {barcode} is replaced. For example, a
                                    // hook ending in ?code={barcode} is called with ?code=A1 when
                                    // Barcode1 is 'A1'.
                                    var hook = webhook.Replace("{barcode}", barcode);
                                    // Each webhook is a blocking GET through Apewer.NetworkUtility
                                    // on the main task, so a slow endpoint delays the end of the
                                    // cycle and the start of the next one.
                                    var response = Apewer.NetworkUtility.HttpGet(hook).ResponseData.Text();
                                    LogInfo($"【Webhook】【{hook}】【{response}】");

                                    try
                                    {
                                        // A reply that is not JSON, or that has no data object or
                                        // no position, leaves the grade unchanged. Any exception
                                        // while parsing is swallowed.
                                        var json = Apewer.Json.From(response);
                                        if (json)
                                        {
                                            var data = json.GetProperty("data");
                                            if (data)
                                            {
                                                var position = data["position"];
                                                // int.TryParse sets webhookGrade to 0 when position
                                                // is not a number. A later webhook with a
                                                // non-numeric position therefore clears a grade set
                                                // by an earlier one.
                                                if (position.NotEmpty()) int.TryParse(position, out webhookGrade);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                    }
                }

                #endregion

                WorkState = EProcessState.记录.ToString();
                // Setting the flag to 0 tells the outer loop the cycle is done. The next 到位信号
                // still needs a 0-to-1 edge on the in-position input before another cycle starts.
                canGo = 0;

                // ValidationResultString decides the final Result. The code below treats "合格" as
                // OK for counting and "失败" as the result that can raise the alarm.
                WorkRecordReal.Result = WorkRecordReal.ValidationResultString(ProjectInfo);
                // CountTimeCost fills TimeCost, which the closing log line reports in
                // milliseconds.
                WorkRecordReal.CountTimeCost();
                // Forced releases and parts for which IsLastModule is true leave the production
                // counts unchanged. Any other result besides "合格" counts as NG.
                if (!_manualForceRelease && !ProjectResultModel.IsLastModule(WorkRecordReal,ProjectInfo))
                {
                    //获取成功和失败数量
                    ProCount.ModuleOKCount = WorkRecordReal.Result == "合格" ? ++ProCount.ModuleOKCount : ProCount.ModuleOKCount;
                    ProCount.ModuleNGCount = WorkRecordReal.Result != "合格" ? ++ProCount.ModuleNGCount : ProCount.ModuleNGCount;
                    // Worked example: with 5 OK, 1 NG and 6 in total, an OK part gives 6 OK, 1 NG
                    // and 7 in total. The rate is then 6/7 = 0.857, rounded to 0.86 and formatted
                    // by the current culture, for example as 86.00%.
                    ProCount.ModuleCount = ++ProCount.ModuleCount;
                    // The rate is rounded to two decimals before formatting as a percentage. For
                    // example, 2 OK out of 3 gives 0.67 and is shown as "67.00%".
                    ProCount.ModuleOkRate = (Math.Round(ProCount.ModuleOKCount * 1.0 / ProCount.ModuleCount, 2)).ToString("P");
                    try
                    {
                        // A failed update is only logged. The in-memory counts keep the increment,
                        // so the screen and the database can differ until the next successful
                        // update.
                        _productionCountService.UpdateAsync(ProCount.Adapt<ProductionCount>()).GetAwaiter()
                            .GetResult();
                    }
                    catch (Exception e)
                    {
                        LogInfo($"【记录】更新生产计数失败:"+e.Message);
                    }
                }

                // The stored record is a new mapped object, so the remark changes below do not
                // alter the WorkRecordReal shown on screen.
                var projectResult = WorkRecordReal.Adapt<ProjectResult>();
                projectResult.Remark = _manualForceRelease ? "手动放行组件" : projectResult.Remark;
                // A webhook grade replaces every other remark in the saved record, including the
                // forced-release note.
                if (webhookGrade > 0) projectResult.Remark = $"已写入 {webhookGrade} 档";

                // A null result counts as a failed insert and is only logged, and the cycle still
                // ends normally.
                var writeRes = _proResultService.InsertAsync(projectResult)
                    .GetAwaiter()
                    .GetResult();
                LogInfo($"【记录】" + (writeRes != null ? "成功" : "失败") + "!");

                LogInfo($"【流程结束】共耗时:{WorkRecordReal.TimeCost}ms -------");
                _curProcessState = EProcessState.空闲;

                // Reloads page 1 and blocks until the UI thread has rebuilt the list.
                if (RefreshRecordFlag)
                    RefreshRecords(1);
                // The alarm sound plays in a loop until the modal AlarmView is closed.
                // Dispatcher.Invoke blocks this worker thread while the dialog is open, so no new
                // cycle starts until then.
                if (WorkRecordReal.Result == "失败")
                {
                    // For a forced release a failed result only gets a log line. The alarm needs a
                    // normal cycle with IsShowNgBox set.
                    if (_manualForceRelease)
                    {
                        LogInfo($"【提示】手动放行结束");
                    }
                    else if (_isShowNgBox)
                    {
                        LogInfo($"【提示音】本次作业失败，开始发出提示音");
                        using SoundPlayer player = new SoundPlayer(Path.Combine(Environment.CurrentDirectory, "Assets", "chord.wav"));
                        // The sound file is loaded from the Assets folder under the current
                        // directory before it is played in a loop.
                        player.Load();
                        player.PlayLooping();
                        // Dispatcher.Invoke runs the modal dialog on the UI thread and returns
                        // only after the dialog closes, and then the sound is stopped.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                _dialogService.ShowDialog("AlarmView", null, res => { });
                            }
                        );
                        player.Stop();
                        player.Dispose();
                    }
                }
                

                // Forced release covers exactly one cycle and is cleared only here. A cycle that
                // ends through an exception keeps the flag set for the next part.
                _manualForceRelease = false;
                break;
            }
        }
    }

    /// <summary>
    /// Gives each cycle a new record, so the barcodes, lengths and remarks of the previous part
    /// cannot carry over into this cycle's checks. The assignment raises PropertyChanged, so the
    /// view switches to the new record.
    /// </summary>
    private void InitProcess()
    {
        WorkRecordReal = new ProjectResultModel();
    }

    /// <summary>
    /// Checks the PLC settings, creates a service for the configured protocol and connects it. Any
    /// exception here, including an EndienType that Enum.Parse cannot match, reaches the caller in
    /// InitTasks, which waits 3 s before trying again.
    /// </summary>
    private void ConnectPlcService()
    {
        // With a null ProjectInfo this returns without connecting. The caller then sees no
        // connected service and skips the state step.
        if (ProjectInfo == null) return;
        if (string.IsNullOrWhiteSpace(ProjectInfo.PlcIp))
            throw new Exception("PLC的IP未配置");
        if (string.IsNullOrWhiteSpace(ProjectInfo.PlcProtoType))
            throw new Exception("PLC的采集协议未配置");
        if (string.IsNullOrWhiteSpace(ProjectInfo.EndienType))
            throw new Exception("PLC的采集协议未选择字节顺序");
        // Valid ports are 1 to 65534; 0, negative values and 65535 are rejected.
        if (ProjectInfo.PlcPort <= 0 || ProjectInfo.PlcPort >= 65535)
            throw new Exception("PLC的Port未配置");

        // Any previous connection is disconnected, then a new service is created from the
        // configured protocol. Read and connect timeouts are fixed at 2 s.
        var res = CommServiceFactory.CreateService(ProjectInfo.PlcProtoType!);
        // A new service is created on every call. _commService is set to null when the factory
        // reports failure, and the check below turns that into an exception.
        _commService = res.IsSuccess ? res.Content : null;
        if (_commService == null)
            throw new Exception($"无采集协议为" + ProjectInfo.PlcProtoType + $"的服务");
        // SlaveAddress and OffsetAddress are narrowed to byte and short, so they must fit 0 to 255
        // and -32768 to 32767.
        var opt = new ConnectionOptions()
        {
            Ip = ProjectInfo.PlcIp,
            Port = ProjectInfo.PlcPort,
            SlaveId = (byte)ProjectInfo.SlaveAddress,
            EndianType = Enum.Parse<EndianType>(ProjectInfo.EndienType!),
            FirstAddress = (short)ProjectInfo.OffsetAddress,
            StringReverse = ProjectInfo.IsReverseString,
            ReadTimeout = 2000,
            ConnectTimeout = 2000
        };
        _commService.Disconnect();
        _commService.Connect(opt);
        // IsConnected after Connect decides the logged result, and the caller reads it again to
        // set PlcStateFlag.
        LogInfo($"【PLC连接】连接PLC[{opt.Ip}:{opt.Port}]结果:{(_commService.IsConnected ? "成功" : "失败")}");
    }

    /// <summary>
    /// Starts the main loop and, unless barcodes come from the PLC, the scanner receive loops. All
    /// are LongRunning tasks on the default scheduler, so each gets its own thread for its blocking
    /// calls.
    /// </summary>
    private void InitTasks()
    {
        _mainTask = Task.Factory.StartNew(() =>
        {
            // canGo starts at -1, so until the first cycle ends or an error occurs the loop runs
            // its passes without the 100 ms pause below. After that it is 1 during a PLC-started
            // cycle and 0 between cycles.
            var canGo = -1;
            while (!_stoppingToken.Token.IsCancellationRequested)
            {
                try
                {
                    // The PLC connection is checked before every state step, so a dropped link
                    // stops the state machine where it is and resumes in the same state once
                    // reconnected. The in-progress WorkRecordReal is kept across the reconnect.
                    if (_commService == null || !_commService.IsConnected)
                    {
                        LogInfo($"【PLC连接】开始连接PLC-----------");
                        ConnectPlcService();
                        // PlcStateFlag drives the connection indicator in the view and is set from
                        // this worker thread.
                        PlcStateFlag = _commService?.IsConnected ?? false;
                        LogInfo($"【PLC连接】连接PLC结果:" + (PlcStateFlag ? "成功" : "失败"));
                        // A failed connect waits 5 s here, and the continue below skips the state
                        // step, so the PLC is retried roughly every 5 s while it stays
                        // unreachable.
                        if (!PlcStateFlag)
                            Task.Delay(5000).GetAwaiter().GetResult();
                    }

                    // The state is read again after any connect attempt. While the PLC is still
                    // disconnected, the pass ends here and no state step runs.
                    PlcStateFlag = _commService?.IsConnected ?? false;
                    if (!PlcStateFlag)
                        continue;
                }
                catch (Exception e)
                {
                    // Connection errors, such as missing PLC settings, wait 3 s before the next
                    // pass, and this pause ignores the stopping token.
                    LogInfo($"【PLC连接】连接PLC出错 -> " + e.Message);
                    Task.Delay(3000).GetAwaiter().GetResult();
                    continue;
                }

                try
                {
                    // MainTaskProcess advances the state machine by one step per call; this loop
                    // is what drives it, so each state must return promptly after setting
                    // _curProcessState. canGo is passed by ref so the 到位信号 step can set it to 1
                    // and an exception or the 记录 step can reset it to 0.
                    MainTaskProcess(ProjectInfo, _stoppingToken.Token, ref canGo);
                }
                catch (Exception e)
                {
                    // Setting canGo to 0 restores the 100 ms pause between passes after any error
                    // in a state.
                    LogInfo($"【主任务】出错 -> " + e.Message);
                    canGo = 0;
                    Task.Delay(1000, _stoppingToken.Token).GetAwaiter().GetResult();
                }

                try
                {
                    // Only canGo 0 causes a pause. A cycle with canGo 1 moves from one state to
                    // the next without waiting.
                    if (canGo == 0)
                        Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                }
                catch
                {
                    // ignored
                }
            }
        }, _stoppingToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        // With barcodes read from PLC memory no scanner receive loops are started at all. Toggling
        // IsBarcodeInPlc at runtime therefore does not create or stop scanner tasks; only a new
        // view model does.
        if (ProjectInfo.IsBarcodeInPlc)
            return;
        // Scanner 1 loop. It waits 3 s per pass while there are no settings or no IP, reconnects
        // whenever the scanner is marked dead, and otherwise blocks on receive and hands the reply
        // to the main task.
        _scanner1Task = Task.Factory.StartNew(() =>
        {
            while (!_stoppingToken.Token.IsCancellationRequested)
            {
                if (ProjectInfo == null)
                    Task.Delay(3000, _stoppingToken.Token).GetAwaiter().GetResult();
                else if (string.IsNullOrEmpty(ProjectInfo.Scanner1Ip))
                    Task.Delay(3000, _stoppingToken.Token).GetAwaiter().GetResult();
                else
                {
                    try
                    {
                        // The reconnect sequence is: wait 1 s, drop the old connection, wait 100
                        // ms, connect, then read the connection state back from the client.
                        if (!IsScanner1Alive)
                        {
                            LogInfo($"【扫码枪1】未连接，准备连接...");
                            Task.Delay(1000, _stoppingToken.Token).GetAwaiter().GetResult();
                            _tcpClient1.DisConnect();
                            Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                            _tcpClient1.ConnectAsync(ProjectInfo.Scanner1Ip, ProjectInfo.Scanner1Port).GetAwaiter()
                                .GetResult();
                            IsScanner1Alive = _tcpClient1.GetConnectionState();
                            LogInfo($"【扫码枪1】重连结果:" + (IsScanner1Alive ? "成功" : "失败"));
                        }

                        // The state is read again on every pass, so a connection lost between
                        // receives is noticed before the next receive. A failed reconnect
                        // continues straight into another reconnect attempt.
                        IsScanner1Alive = _tcpClient1.GetConnectionState();
                        if (!IsScanner1Alive)
                        {
                            LogInfo($"【扫码枪1】重连后失败...");
                            continue;
                        }

                        // The receive call blocks until the scanner sends something, so every
                        // message, solicited or not, passes through here. Only the first message
                        // after the main task sets _acquireBarcode1Flag is kept as Barcode1Cache;
                        // any others are logged and dropped.
                        var resp = _tcpClient1
                            .ReceiveMsgAsync(-1, 1024, _stoppingToken.Token).GetAwaiter().GetResult();
                        // Every non-empty reply is logged, even when no scan state is waiting for
                        // it.
                        if (!string.IsNullOrEmpty(resp)) LogInfo($"【扫码枪1】获取的条码--> " + resp);

                        // The flag is cleared before the cache is written, so one trigger captures
                        // exactly one response. The main task polls Barcode1Cache for a non-empty
                        // value, which means an empty response is treated the same as no response.
                        if (_acquireBarcode1Flag)
                        {
                            _acquireBarcode1Flag = false;
                            Barcode1Cache = resp;
                            Barcode1Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    catch (Exception e)
                    {
                        // Any receive error marks the scanner as dead, so the next pass
                        // disconnects and reconnects. That reconnect pass waits about 1.1 s before
                        // connecting.
                        IsScanner1Alive = false;
                        LogInfo($"【扫码枪1】读取数据出错，原因--> " + e.Message);
                    }

                    try
                    {
                        Task.Delay(1000, _stoppingToken.Token);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }, _stoppingToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        // The scanner 2–4 loops start only if that scanner is enabled when the view model is
        // built. Enabling one later leaves its barcode cache always empty, and that state then
        // runs out its retries.
        if (ProjectInfo.Scanner2Enabled)
            _scanner2Task = Task.Factory.StartNew(() =>
            {
                // Scanner 2 loop, identical to scanner 1 except that it uses _tcpClient2,
                // Scanner2Ip and Scanner2Port and feeds Barcode2Cache.
                while (!_stoppingToken.Token.IsCancellationRequested)
                {
                    if (ProjectInfo == null)
                        Task.Delay(3000, _stoppingToken.Token).GetAwaiter().GetResult();
                    else if (string.IsNullOrEmpty(ProjectInfo.Scanner2Ip))
                        Task.Delay(3000, _stoppingToken.Token).GetAwaiter().GetResult();
                    else
                    {
                        try
                        {
                            if (!IsScanner2Alive)
                            {
                                LogInfo($"【扫码枪2】未连接，准备连接...");
                                Task.Delay(1000, _stoppingToken.Token).GetAwaiter().GetResult();
                                _tcpClient2.DisConnect();
                                Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                                _tcpClient2.ConnectAsync(ProjectInfo.Scanner2Ip, ProjectInfo.Scanner2Port).GetAwaiter()
                                    .GetResult();
                                IsScanner2Alive = _tcpClient2.GetConnectionState();
                                LogInfo($"【扫码枪2】重连结果:" + (IsScanner2Alive ? "成功" : "失败"));
                            }

                            IsScanner2Alive = _tcpClient2.GetConnectionState();
                            if (!IsScanner2Alive)
                            {
                                LogInfo($"【扫码枪2】重连后失败...");
                                continue;
                            }

                            var resp = _tcpClient2
                                .ReceiveMsgAsync(-1, 1024, _stoppingToken.Token).GetAwaiter().GetResult();
                            if (!string.IsNullOrEmpty(resp)) LogInfo($"扫码枪2获取的条码--> " + resp);

                            if (_acquireBarcode2Flag)
                            {
                                _acquireBarcode2Flag = false;
                                Barcode2Cache = resp;
                                Barcode2Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }
                        catch (Exception e)
                        {
                            IsScanner2Alive = false;
                            LogInfo($"扫码枪2读取数据出错，原因--> " + e.Message);
                        }

                        try
                        {
                            Task.Delay(1000, _stoppingToken.Token);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }, _stoppingToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        // Scanner 3 loop, the same as scanner 1 but using _tcpClient3, Scanner3Ip and Scanner3Port
        // and feeding Barcode3Cache.
        if (ProjectInfo.Scanner3Enabled)
            _scanner3Task = Task.Factory.StartNew(() =>
            {
                while (!_stoppingToken.Token.IsCancellationRequested)
                {
                    if (ProjectInfo == null)
                        Task.Delay(3000, _stoppingToken.Token).GetAwaiter().GetResult();
                    else if (string.IsNullOrEmpty(ProjectInfo.Scanner3Ip))
                        Task.Delay(3000, _stoppingToken.Token).GetAwaiter().GetResult();
                    else
                    {
                        try
                        {
                            if (!IsScanner3Alive)
                            {
                                LogInfo($"【扫码枪3】未连接，准备连接...");
                                Task.Delay(1000, _stoppingToken.Token).GetAwaiter().GetResult();
                                _tcpClient3.DisConnect();
                                Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                                _tcpClient3.ConnectAsync(ProjectInfo.Scanner3Ip, ProjectInfo.Scanner3Port).GetAwaiter()
                                    .GetResult();
                                IsScanner3Alive = _tcpClient3.GetConnectionState();
                                LogInfo($"【扫码枪3】重连结果:" + (IsScanner3Alive ? "成功" : "失败"));
                            }

                            IsScanner3Alive = _tcpClient3.GetConnectionState();
                            if (!IsScanner3Alive)
                            {
                                LogInfo($"【扫码枪3】重连后失败...");
                                continue;
                            }

                            var resp = _tcpClient3
                                .ReceiveMsgAsync(-1, 1024, _stoppingToken.Token).GetAwaiter().GetResult();
                            if (!string.IsNullOrEmpty(resp)) LogInfo($"扫码枪3获取的条码--> " + resp);

                            if (_acquireBarcode3Flag)
                            {
                                _acquireBarcode3Flag = false;
                                Barcode3Cache = resp;
                                Barcode3Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }
                        catch (Exception e)
                        {
                            IsScanner3Alive = false;
                            LogInfo($"扫码枪3读取数据出错，原因--> " + e.Message);
                        }

                        try
                        {
                            Task.Delay(1000, _stoppingToken.Token);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }, _stoppingToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        // Anti-counterfeit scanner loop, the same as scanner 1 but using _tcpClient4,
        // SecurityScannerIp and SecurityScannerPort and feeding Barcode4Cache for the 扫防伪码 state.
        if (ProjectInfo.Scanner4Enabled)
            _scanner4Task = Task.Factory.StartNew(() =>
            {
                while (!_stoppingToken.Token.IsCancellationRequested)
                {
                    if (ProjectInfo == null)
                        Task.Delay(3000, _stoppingToken.Token).GetAwaiter().GetResult();
                    else if (string.IsNullOrEmpty(ProjectInfo.SecurityScannerIp))
                        Task.Delay(3000, _stoppingToken.Token).GetAwaiter().GetResult();
                    else
                    {
                        try
                        {
                            if (!IsScanner4Alive)
                            {
                                LogInfo($"【防伪码扫码枪】未连接，准备连接...");
                                Task.Delay(1000, _stoppingToken.Token).GetAwaiter().GetResult();
                                _tcpClient4.DisConnect();
                                Task.Delay(100, _stoppingToken.Token).GetAwaiter().GetResult();
                                _tcpClient4.ConnectAsync(ProjectInfo.SecurityScannerIp, ProjectInfo.SecurityScannerPort).GetAwaiter()
                                    .GetResult();
                                IsScanner4Alive = _tcpClient4.GetConnectionState();
                                LogInfo($"【防伪码扫码枪】重连结果:" + (IsScanner4Alive ? "成功" : "失败"));
                            }

                            IsScanner4Alive = _tcpClient4.GetConnectionState();
                            if (!IsScanner4Alive)
                            {
                                LogInfo($"【防伪码扫码枪】重连后失败...");
                                continue;
                            }

                            var resp = _tcpClient4
                                .ReceiveMsgAsync(-1, 1024, _stoppingToken.Token).GetAwaiter().GetResult();
                            if (!string.IsNullOrEmpty(resp)) LogInfo($"防伪码扫码枪获取的条码--> " + resp);

                            if (_acquireBarcode4Flag)
                            {
                                _acquireBarcode4Flag = false;
                                Barcode4Cache = resp;
                                Barcode4Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }
                        catch (Exception e)
                        {
                            IsScanner4Alive = false;
                            LogInfo($"防伪码扫码枪读取数据出错，原因--> " + e.Message);
                        }

                        try
                        {
                            Task.Delay(1000, _stoppingToken.Token);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }, _stoppingToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

    /// <summary>
    /// Paging state for the record list. PageSize starts at 30 and is passed to the results service
    /// with each page request.
    /// </summary>
    private long _totalPages;
    private long _pageSize = 30;
    private long _pageIndex = 1;

    /// <summary>
    /// The paging setters also raise changes for the paging commands, so the view re-reads them
    /// after each page move.
    /// </summary>
    public long TotalPages
    {
        get => _totalPages;
        set
        {
            if (_totalPages == value) return;
            _totalPages = value;
            OnPropertyChanged(nameof(PageNexCommand));
            OnPropertyChanged(nameof(TotalPages));
        }
    }

    public long PageSize
    {
        get => _pageSize;
        set
        {
            if (_pageSize == value) return;
            _pageSize = value;
            OnPropertyChanged(nameof(PageNexCommand));
            OnPropertyChanged(nameof(PagePreCommand));
            OnPropertyChanged(nameof(PageSize));
        }
    }

    public long PageIndex
    {
        get => _pageIndex;
        set
        {
            if (_pageIndex == value) return;
            _pageIndex = value;
            OnPropertyChanged(nameof(PageNexCommand));
            OnPropertyChanged(nameof(PagePreCommand));
            OnPropertyChanged(nameof(PageIndex));
        }
    }

    /// <summary>
    /// The lock serialises the database insert across the main task, the scanner tasks and the UI
    /// thread; the UI insert is queued to the UI thread, not waited for, so no thread holds the lock
    /// while waiting for the UI thread. The level and topic parameters are ignored, and every entry is
    /// stored as Information.
    /// </summary>
    private void LogInfo(string msg, LogLevel logLevel = LogLevel.Information, string? topic = null, bool saveDb = true)
    {
        lock (_logLock)
        {
            // The entry is built inside the lock. The on-screen copy below takes only its time and
            // message.
            var newLog = new Log()
            {
                Message = msg,
                Level = LogLevel.Information.ToString(),
                LoggedTime = DateTime.Now,
                CreateTime = DateTime.Now
            };
            try
            {
                _logger.LogInformation(msg);
                // The database insert is synchronous and runs while the lock is held. Every caller
                // of LogInfo, including the main task in the middle of a cycle, waits for it, and
                // a failed insert is dropped without a trace.
                _logService.InsertAsync(newLog).GetAwaiter().GetResult();
            }
            catch
            {
                // ignored
            }

            // InvokeAsync only queues the insert. The null checks skip it when there is no
            // application or dispatcher, such as during shutdown.
            System.Windows.Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                try
                {
                    if (!RefreshLogFlag)
                        return;
                    // Only the time and the message are copied, so the on-screen entry carries no
                    // level.
                    LogList.Insert(0, new Log
                    {
                        LoggedTime = newLog.LoggedTime,
                        Message = newLog.Message
                    });
                    // The on-screen list keeps only the 200 newest entries. Older entries are
                    // still in the database.
                    if (LogList.Count > 200) LogList.RemoveAt(LogList.Count - 1);
                }
                catch
                {
                    // ignored
                }
            });
        }
    }

    /// <summary>
    /// Loads one page from the results service on the calling thread, then rebuilds RecordModels on
    /// the UI thread. Invoke waits for the UI thread, so a call from the main task in 记录 blocks
    /// until the list has been rebuilt.
    /// </summary>
    private void RefreshRecords(long pageIndex)
    {
        var records = _proResultService.GetPagedInfoListAsync(pageIndex, PageSize).GetAwaiter().GetResult();
        System.Windows.Application.Current?.Dispatcher.Invoke(() =>
        {
            RecordModels.Clear();
            var index = 1;
            // TotalPages is rounded up, so for example 61 records at 30 per page gives 3 pages.
            TotalPages = (long)Math.Ceiling(records.Total * 1.0 / records.PageSize);
            if (records?.Data?.Count > 0)
                foreach (var r in records.Data)
                {
                    var model = r.Adapt<ProjectResultModel>();
                    // Index numbers the rows within the page, so page 2 starts again at 1.
                    model.Index = index++;
                    // A missing CreateTime is shown as the current time.
                    model.CreatedTime = (r.CreateTime ?? DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
                    RecordModels.Add(model);
                }
        });
    }

    /// <summary>
    /// Worked example: with TotalPages 3 and PageIndex 3, the increment gives 4 and the clamp
    /// brings it back to 3, so the last page is simply reloaded.
    /// </summary>
    public ICommand PageNexCommand => new DelegateCommand(() =>
    {
        PageIndex += 1;
        // PageIndex is clamped to TotalPages and then raised to 1 if it is 0, so an empty table
        // still shows page 1.
        PageIndex = PageIndex > TotalPages ? TotalPages : PageIndex;
        PageIndex = PageIndex == 0 ? 1 : PageIndex;
        RefreshRecords(PageIndex);
    });

    /// <summary>
    /// PageIndex never drops below 1, so on page 1 this command just reloads page 1.
    /// </summary>
    public ICommand PagePreCommand => new DelegateCommand(() =>
    {
        PageIndex -= 1;
        PageIndex = PageIndex < 1 ? 1 : PageIndex;
        RefreshRecords(PageIndex);
    });

    /// <summary>
    /// Publishes OpenMenuEvent with the name of the history-log menu, and the subscriber decides
    /// what opens.
    /// </summary>
    public ICommand LogHistoryCommand => new DelegateCommand(() => { _ea.GetEvent<OpenMenuEvent>().Publish("历史日志"); });

    /// <summary>
    /// The success message is shown even when the reload found no configuration, right after the
    /// missing-settings message.
    /// </summary>
    public ICommand RefreshProjectCommand => new DelegateCommand(() =>
    {
        RefrershProjectInfo();
        System.Windows.MessageBox.Show("项目刷新成功");
    });

    /// <summary>
    /// Reloads the configuration row matching Id &gt; 0 through a blocking call. It runs from the
    /// constructor, from RefreshProjectCommand and from UpdateProjetEvent, so it can run on the UI
    /// thread or on a publisher's thread while the main task keeps reading ProjectInfo.
    /// </summary>
    private void RefrershProjectInfo()
    {
        var projectInfo = _projectConfigService.GetAsync(m => m.Id > 0).GetAwaiter().GetResult();
        // A missing configuration only shows a message. The code below still runs and falls back
        // to an empty model and a disabled NG dialog.
        if (projectInfo == null)
        {
            System.Windows.MessageBox.Show("项目参数未配置，请配置参数");
        }
        // ExtraProperty is a ';'-separated list. Only an entry exactly "box:1" enables the NG
        // dialog, and a missing or different entry disables it.
        var extProp = projectInfo?.ExtraProperty?.Split(";")?.ToList() ?? new List<string>();
        // The first entry containing "box" anywhere decides the setting. For example, "a:1;box:1"
        // enables the dialog, while "box:1 " with a trailing space, or "box:0", disables it.
        var boxCF = extProp.FirstOrDefault(m => m.Contains("box"));
        if (boxCF == null)
        {
            IsShowNgBox = false;
            BoxControlString = "弹框未开启";
        }
        else if (boxCF == "box:1")
        {
            IsShowNgBox = true;
            BoxControlString = "弹框开启";
        }
        else
        {
            IsShowNgBox = false;
            BoxControlString = "弹框未开启";
        }
        // When no configuration exists an empty model is used, and the in-position and release
        // type flags default to numeric.
        ProjectInfo = projectInfo?.Adapt<ProjectConfigModel>() ?? new ProjectConfigModel();
        ProjectInfo.ReleaseAddressIsBool = ProjectInfo.ReleaseAddressIsBool ?? false;
        ProjectInfo.InpositionAddressIsBool = ProjectInfo.InpositionAddressIsBool ?? false;
    }

    /// <summary>
    /// The question is asked before the configuration is read. Yes stores box:1 and enables the NG
    /// dialog, and No stores box:0 and disables it. Without a configuration row nothing changes and
    /// the flags keep their values.
    /// </summary>
    public ICommand BoxControlCommand => new DelegateCommand(() =>
    {
        var answer = System.Windows.MessageBox.Show("是否确认取消校验失败不弹出提示框? 选择Yes，启用NG弹框； 选用No，不启用NG弹框", "弹出提示框切换确认",
            MessageBoxButton.YesNo, MessageBoxImage.Warning);

        var projectInfo = _projectConfigService.GetAsync(m => m.Id > 0).GetAwaiter().GetResult();
        if (projectInfo == null)
        {
            System.Windows.MessageBox.Show("项目参数未配置，请配置参数");
            return;
        }
        var extProp = projectInfo.ExtraProperty?.Split(";")?.ToList() ?? new List<string>();
        string boxCF = extProp.FirstOrDefault(m => m.Contains("box"));
        if (answer == MessageBoxResult.Yes)
        {
            boxCF = "box:1";
            IsShowNgBox = true;
            BoxControlString = "弹框开启"; 
        }
        else
        {
            boxCF = "box:0";
            IsShowNgBox = false;
            BoxControlString = "弹框未开启";
        }

        // Every other ExtraProperty entry is discarded, and only the box setting is saved back.
        extProp.Clear();
        extProp.Add(boxCF);
        projectInfo.ExtraProperty = string.Join(";", extProp.ToArray());
        // The flags are already changed in memory before this save. If the update fails, the
        // dialog setting on screen differs from the stored one until the next reload.
        var changeRes = _projectConfigService.UpdateAsync(projectInfo).GetAwaiter().GetResult();
        System.Windows.MessageBox.Show($"更新切换规则结果" + (changeRes ? "成功" : "失败") + ", 弹框开启结果为:" + (IsShowNgBox ? "开启" : "未开启"), "弹出提示框切换结果提示");
    });

    /// <summary>
    /// Set by the main task after each connection check, and read by the view for the PLC status.
    /// </summary>
    public bool PlcStateFlag
    {
        get => _plcState;
        set
        {
            if (_plcState == value) return;
            _plcState = value;
            OnPropertyChanged(nameof(PlcStateFlag));
        }
    }

    /// <summary>
    /// Also raises a change for ForceReleaseCommand, whose action checks this value when it runs.
    /// </summary>
    public int ScanInposition
    {
        get => _scanInposition;
        set
        {
            if (_scanInposition == value) return;
            _scanInposition = value;
            OnPropertyChanged(nameof(ForceReleaseCommand));
            OnPropertyChanged(nameof(ScanInposition));
        }
    }

    /// <summary>
    /// Written on every 到位信号 pass. It is used here only for the release-reset decision and for
    /// display.
    /// </summary>
    public int ScanFinish
    {
        get => _scanFinish;
        set
        {
            if (_scanFinish == value) return;
            _scanFinish = value;
            OnPropertyChanged(nameof(ScanFinish));
        }
    }

    /// <summary>
    /// Set from the main task on most passes. The ordinal comparison avoids a notification when the
    /// same state text is written again.
    /// </summary>
    public string WorkState
    {
        get => _workState;
        set
        {
            if (string.Equals(_workState, value, StringComparison.Ordinal))
                return;
            _workState = value;
            OnPropertyChanged(nameof(WorkState));
        }
    }

    public bool IsScanner1Alive
    {
        get => _isScanner1Alive;
        set
        {
            if (_isScanner1Alive == value) return;
            _isScanner1Alive = value;
            OnPropertyChanged(nameof(IsScanner1Alive));
        }
    }

    /// <summary>
    /// Written by scanner 1's receive loop, and cleared and polled by the 扫码1 state. The main task
    /// only checks whether it is empty before filtering it.
    /// </summary>
    public string Barcode1Cache
    {
        get => _barcode1Cache;
        set
        {
            if (string.Equals(_barcode1Cache, value, StringComparison.Ordinal))
                return;
            _barcode1Cache = value;
            OnPropertyChanged(nameof(Barcode1Cache));
        }
    }

    /// <summary>
    /// Time stamp of the last captured reply, formatted as yyyy-MM-dd HH:mm:ss. It is set only when
    /// the reply was kept.
    /// </summary>
    public string Barcode1Time
    {
        get => _barcode1Time;
        set
        {
            if (string.Equals(_barcode1Time, value, StringComparison.Ordinal))
                return;
            _barcode1Time = value;
            OnPropertyChanged(nameof(Barcode1Time));
        }
    }

    public bool IsScanner2Alive
    {
        get => _isScanner2Alive;
        set
        {
            if (_isScanner2Alive == value) return;
            _isScanner2Alive = value;
            OnPropertyChanged(nameof(IsScanner2Alive));
        }
    }

    public string Barcode2Cache
    {
        get => _barcode2Cache;
        set
        {
            if (string.Equals(_barcode2Cache, value, StringComparison.Ordinal))
                return;
            _barcode2Cache = value;
            OnPropertyChanged(nameof(Barcode2Cache));
        }
    }

    public string Barcode2Time
    {
        get => _barcode2Time;
        set
        {
            if (string.Equals(_barcode2Time, value, StringComparison.Ordinal))
                return;
            _barcode2Time = value;
            OnPropertyChanged(nameof(Barcode2Time));
        }
    }

    public bool IsScanner3Alive
    {
        get => _isScannner3Alive;
        set
        {
            if (_isScannner3Alive == value) return;
            _isScannner3Alive = value;
            OnPropertyChanged(nameof(IsScanner3Alive));
        }
    }

    public string Barcode3Cache
    {
        get => _barcode3Cache;
        set
        {
            if (string.Equals(_barcode3Cache, value, StringComparison.Ordinal))
                return;
            _barcode3Cache = value;
            OnPropertyChanged(nameof(Barcode3Cache));
        }
    }

    public string Barcode3Time
    {
        get => _barcode3Time;
        set
        {
            if (string.Equals(_barcode3Time, value, StringComparison.Ordinal))
                return;
            _barcode3Time = value;
            OnPropertyChanged(nameof(Barcode3Time));
        }
    }

    public bool IsScanner4Alive
    {
        get => _isScannner4Alive;
        set
        {
            if (_isScannner4Alive == value) return;
            _isScannner4Alive = value;
            OnPropertyChanged(nameof(IsScanner4Alive));
        }
    }

    /// <summary>
    /// Fed by the anti-counterfeit scanner's loop, and cleared and polled by the 扫防伪码 state.
    /// </summary>
    public string Barcode4Cache
    {
        get => _barcode4Cache;
        set
        {
            if (string.Equals(_barcode4Cache, value, StringComparison.Ordinal))
                return;
            _barcode4Cache = value;
            OnPropertyChanged(nameof(Barcode4Cache));
        }
    }

    public string Barcode4Time
    {
        get => _barcode4Time;
        set
        {
            if (string.Equals(_barcode4Time, value, StringComparison.Ordinal))
                return;
            _barcode4Time = value;
            OnPropertyChanged(nameof(Barcode4Time));
        }
    }

    /// <summary>
    /// Null until the first timer tick, about a second after construction.
    /// </summary>
    public string RunTime
    {
        get => _runTime;
        set
        {
            if (string.Equals(_runTime, value, StringComparison.Ordinal))
                return;
            _runTime = value;
            OnPropertyChanged(nameof(RunTime));
        }
    }

    /// <summary>
    /// RefreshRecords clears and refills this collection in place, so the setter is not used there.
    /// </summary>
    public ObservableCollection<ProjectResultModel> RecordModels
    {
        get => _recordModels;
        set
        {
            if (Equals(_recordModels, value)) return;
            _recordModels = value;
            OnPropertyChanged(nameof(RecordModels));
        }
    }

    /// <summary>
    /// LogInfo inserts the newest entries at index 0 on the UI thread.
    /// </summary>
    public ObservableCollection<Log> LogList
    {
        get => _logList;
        set
        {
            if (Equals(_logList, value)) return;
            _logList = value;
            OnPropertyChanged(nameof(LogList));
        }
    }

    public bool RefreshLogFlag
    {
        get => _refreshLogFlag;
        set
        {
            if (_refreshLogFlag == value) return;
            _refreshLogFlag = value;
            OnPropertyChanged(nameof(RefreshLogFlag));
        }
    }

    public bool RefreshRecordFlag
    {
        get => _refreshRecordFlag;
        set
        {
            if (_refreshRecordFlag == value) return;
            _refreshRecordFlag = value;
            OnPropertyChanged(nameof(RefreshRecordFlag));
        }
    }


    /// <summary>
    /// The same instance is incremented by 记录 on the main task and zeroed by ResetCounterCommand on
    /// the UI thread, and both write it to the database.
    /// </summary>
    public ProductionCountModel ProCount
    {
        get => _proCount;
        set
        {
            if (Equals(_proCount, value)) return;
            _proCount = value;
            OnPropertyChanged(nameof(ProCount));
        }
    }

    /// <summary>
    /// Read by 记录 to decide whether a failed result opens the alarm dialog and plays the sound.
    /// </summary>
    public bool IsShowNgBox
    {
        get => _isShowNgBox;
        set
        {
            if (_isShowNgBox == value) return;
            _isShowNgBox = value;
            OnPropertyChanged(nameof(BoxControlCommand));
            OnPropertyChanged(nameof(IsShowNgBox));
        }
    }

    /// <summary>
    /// Status text for the NG dialog setting, always set together with IsShowNgBox.
    /// </summary>
    public string BoxControlString
    {
        get => _boxControlString;
        set
        {
            if (string.Equals(_boxControlString, value, StringComparison.Ordinal))
                return;
            _boxControlString = value;
            OnPropertyChanged(nameof(BoxControlString));
        }
    }

    /// <summary>
    /// The dialog is modal, so its callback runs before the command returns. The flag it sets is
    /// picked up by the main task on its next pass through 到位信号 or the current scan state.
    /// </summary>
    public ICommand ForceReleaseCommand => new DelegateCommand(() =>
    {
        // Forced release is only offered while the part reads as in position.
        if (ScanInposition != AppConsts.InPostion)
        {
            MessageBox.Show("组件未到位，无法放行组件", "无组件提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        var param = new DialogParameters();
        param.Add("title", "请输入强制放行组件的密码");
        _dialogService.ShowDialog("InputMessageView", param, callback =>
        {
            if (callback.Result != ButtonResult.OK) return;
            // InputTxt carries the text typed into the dialog.
            var res = callback.Parameters.GetValue<string>("InputTxt");
            // Forced release is armed only when the entered text matches this value exactly. A
            // wrong entry clears any earlier arming.
            _manualForceRelease = res.Equals("<force-release-password>");
            LogInfo($"强制放行密码输入" + (_manualForceRelease ? "成功，开始放行组件" : "失败，停止放行组件"), LogLevel.Warning);
        });
    });

    /// <summary>
    /// In PLC mode it reads barcode 1 once and shows any failure in a message box. In scanner mode
    /// it only sends the trigger. The receive loop logs the reply, but keeps it in Barcode1Cache
    /// only if a scan state is waiting for it.
    /// </summary>
    public ICommand TestScanner1Command => new DelegateCommand(() =>
    {
        if (ProjectInfo == null)
            return;
        if (ProjectInfo.IsBarcodeInPlc)
        {
            if (string.IsNullOrWhiteSpace(ProjectInfo.Scanner1Address))
            {
                System.Windows.MessageBox.Show($"【测试条码1】-> 扫码枪1的读取地址为空", "测试条码1");
                return;
            }

            if (_commService == null || !_commService.IsConnected)
            {
                System.Windows.MessageBox.Show($"【测试条码1】-> PLC未连接", "测试条码1");
                return;
            }

            // Uses the same configured string length as the 读取PLC条码1 state, but with no filtering
            // and no retries.
            var readRes = _commService.ReadString(ProjectInfo.Scanner1Address, (ushort)ProjectInfo.BarcodeString1Length);

            if (!readRes.IsSuccess)
            {
                System.Windows.MessageBox.Show(
                    $"【测试条码1】-> 读取条码1地址" + ProjectInfo.Scanner1Address + "的值失败:" + readRes.Message,
                    "测试条码1");
                return;
            }

            // A successful read with null content is reported as empty, while an empty string
            // passes this check.
            if (readRes.Content == null)
            {
                System.Windows.MessageBox.Show($"【测试条码1】-> 读取条码1地址" + ProjectInfo.Scanner1Address + "的值为空", "测试条码1");
                return;
            }

            LogInfo($"【测试扫码枪1】-> 读取条码1地址{ProjectInfo.Scanner1Address}的值为【{readRes.Content}】");

            // Only test 1 copies the value it read into the current record, and it does so without
            // the filtering or length check.
            WorkRecordReal.Barcode1 = readRes.Content;
        }
        else
        {
            // A missing trigger command is sent as an empty string.
            if (_tcpClient1.SendMsgAsync(ProjectInfo.Scanner1TriggerCommand ?? string.Empty).GetAwaiter().GetResult())
                LogInfo($"【测试扫码枪1】-> 发送触发扫码命令[{ProjectInfo.Scanner1TriggerCommand}]成功");
            else
                LogInfo($"【测试扫码枪1】-> 发送触发扫码命令[{ProjectInfo.Scanner1TriggerCommand}]失败");
        }
    });

    /// <summary>
    /// Same as the scanner 1 test but for scanner 2, except that a value read from the PLC is only
    /// logged.
    /// </summary>
    public ICommand TestScanner2Command => new DelegateCommand(() =>
    {
        if (ProjectInfo == null)
            return;
        if (ProjectInfo.IsBarcodeInPlc)
        {
            if (string.IsNullOrWhiteSpace(ProjectInfo.Scanner2Address))
            {
                System.Windows.MessageBox.Show("【测试条码2】-> 扫码枪2的读取地址为空", "测试条码1");
                return;
            }

            if (_commService == null || !_commService.IsConnected)
            {
                System.Windows.MessageBox.Show($"【测试条码2】-> PLC未连接", "测试条码1");
                return;
            }

            var readRes = _commService.ReadString(ProjectInfo.Scanner2Address, (ushort)ProjectInfo.BarcodeString2Length);

            if (!readRes.IsSuccess)
            {
                System.Windows.MessageBox.Show(
                    $"【测试条码2】-> 读取条码2地址" + ProjectInfo.Scanner2Address + "的值失败:" + readRes.Message,
                    "测试条码1");
                return;
            }

            if (readRes.Content == null)
            {
                System.Windows.MessageBox.Show($"【测试条码2】-> 读取条码2地址" + ProjectInfo.Scanner2Address + "的值为空", "测试条码1");
                return;
            }

            LogInfo($"【测试扫码枪2】-> 读取条码2地址{ProjectInfo.Scanner2Address}的值为【{readRes.Content}】");
        }
        else
        {
            if (_tcpClient2.SendMsgAsync(ProjectInfo.Scanner2TriggerCommand ?? string.Empty).GetAwaiter().GetResult())
                LogInfo($"【测试扫码枪2】-> 发送触发扫码命令[{ProjectInfo.Scanner2TriggerCommand}]成功");
            else
                LogInfo($"【测试扫码枪2】-> 发送触发扫码命令[{ProjectInfo.Scanner2TriggerCommand}]失败");
        }
    });

    /// <summary>
    /// Same as the scanner 2 test, for scanner 3's address, string length and trigger command.
    /// </summary>
    public ICommand TestScanner3Command => new DelegateCommand(() =>
    {
        if (ProjectInfo == null)
            return;
        if (ProjectInfo.IsBarcodeInPlc)
        {
            if (string.IsNullOrWhiteSpace(ProjectInfo.Scanner3Address))
            {
                System.Windows.MessageBox.Show("【测试条码3】-> 扫码枪3的读取地址为空", "测试条码1");
                return;
            }

            if (_commService == null || !_commService.IsConnected)
            {
                System.Windows.MessageBox.Show($"【测试条码3】-> PLC未连接", "测试条码1");
                return;
            }

            var readRes = _commService.ReadString(ProjectInfo.Scanner3Address, (ushort)ProjectInfo.BarcodeString3Length);

            if (!readRes.IsSuccess)
            {
                System.Windows.MessageBox.Show(
                    $"【测试条码3】-> 读取条码3地址" + ProjectInfo.Scanner3Address + "的值失败:" + readRes.Message,
                    "测试条码1");
                return;
            }

            if (readRes.Content == null)
            {
                System.Windows.MessageBox.Show($"【测试条码3】-> 读取条码3地址" + ProjectInfo.Scanner3Address + "的值为空", "测试条码1");
                return;
            }

            LogInfo($"【测试扫码枪3】-> 读取条码3地址{ProjectInfo.Scanner3Address}的值为【{readRes.Content}】");
        }
        else
        {
            if (_tcpClient3.SendMsgAsync(ProjectInfo.Scanner3TriggerCommand ?? string.Empty).GetAwaiter().GetResult())
                LogInfo($"【测试扫码枪3】-> 发送触发扫码命令[{ProjectInfo.Scanner3TriggerCommand}]成功");
            else
                LogInfo($"【测试扫码枪3】-> 发送触发扫码命令[{ProjectInfo.Scanner3TriggerCommand}]失败");
        }
    });

    /// <summary>
    /// Same test for the anti-counterfeit scanner, using SecurityScannerAddress,
    /// BarcodeString4Length and SecurityScannerTriggerCommand.
    /// </summary>
    public ICommand TestScanner4Command => new DelegateCommand(() =>
    {
        if (ProjectInfo == null)
            return;
        if (ProjectInfo.IsBarcodeInPlc)
        {
            if (string.IsNullOrWhiteSpace(ProjectInfo.SecurityScannerAddress))
            {
                System.Windows.MessageBox.Show("【测试防伪码】-> 防伪码扫码枪的读取地址为空", "测试防伪码");
                return;
            }

            if (_commService == null || !_commService.IsConnected)
            {
                System.Windows.MessageBox.Show($"【测试防伪码】-> PLC未连接", "测试防伪码");
                return;
            }

            var readRes = _commService.ReadString(ProjectInfo.SecurityScannerAddress, (ushort)ProjectInfo.BarcodeString4Length);

            if (!readRes.IsSuccess)
            {
                System.Windows.MessageBox.Show(
                    $"【测试防伪码】-> 读取防伪码地址" + ProjectInfo.SecurityScannerAddress + "的值失败:" + readRes.Message,
                    "测试防伪码");
                return;
            }

            if (readRes.Content == null)
            {
                System.Windows.MessageBox.Show($"【测试防伪码】-> 读取防伪码地址" + ProjectInfo.SecurityScannerAddress + "的值为空", "测试防伪码");
                return;
            }

            LogInfo($"【测试扫码枪3】-> 读取防伪码地址{ProjectInfo.SecurityScannerAddress}的值为【{readRes.Content}】");
        }
        else
        {
            if (_tcpClient4.SendMsgAsync(ProjectInfo.SecurityScannerTriggerCommand ?? string.Empty).GetAwaiter().GetResult())
                LogInfo($"【测试防伪码扫码枪】-> 发送触发扫码命令[{ProjectInfo.SecurityScannerTriggerCommand}]成功");
            else
                LogInfo($"【测试防伪码扫码枪】-> 发送触发扫码命令[{ProjectInfo.SecurityScannerTriggerCommand}]失败");
        }
    });

    /// <summary>
    /// Only sets a flag. The cycle starts the next time the main task runs 到位信号, without any PLC
    /// read.
    /// </summary>
    public ICommand TriggerInPositionCommand => new DelegateCommand(() =>
    {
        if (System.Windows.MessageBox.Show("是否手动模拟到位信号，并开始工作流程?", "手动触发到位",
                MessageBoxButton.YesNo) == MessageBoxResult.No)
            return;
        _manualTriggerInposition = true;
    });

    /// <summary>
    /// The in-memory counts are zeroed before the database update is awaited, so the next counted
    /// cycle starts from 1 even if the update fails.
    /// </summary>
    public ICommand ResetCounterCommand => new DelegateCommand(async () =>
    {
        if (System.Windows.MessageBox.Show("是否复位所有的计数?", "计数复位",
                MessageBoxButton.YesNo) == MessageBoxResult.No)
            return;
        ProCount.ModuleOKCount = 0;
        ProCount.ModuleNGCount = 0;
        ProCount.ModuleCount = 0;
        ProCount.ModuleOkRate = "0%";
        ProCount.RecordTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        await _productionCountService.UpdateAsync(ProCount.Adapt<ProductionCount>());
    });

    private bool _showWriteCommand;

    public bool ShowWriteCommand
    {
        get => _showWriteCommand;
        set
        {
            if (_showWriteCommand == value) return;
            _showWriteCommand = value;
            OnPropertyChanged(nameof(ShowWriteCommand));
        }
    }

    /// <summary>
    /// Simulates an arrival by writing the in-position address. Worked example with InpositionVal
    /// "1": a register reading 1 is written as 0, and any other reading is written as 1. A press
    /// from 0 therefore writes 1, and the next press writes 0 again.
    /// </summary>
    public ICommand WriteInPositionCommand => new DelegateCommand(() =>
    {
        if (_commService == null || !_commService.IsConnected)
        {
            System.Windows.MessageBox.Show($"PLC未连接，或者掉线");
            return;
        }

        if (string.IsNullOrEmpty(ProjectInfo.InpositionAddress))
        {
            System.Windows.MessageBox.Show($"【写入到位信号】-> 读取到位地址为空");
            return;
        }

        // This command reads a numeric in-position address as a holding register, whereas the main
        // loop reads it as an input register.
        var dataType = ProjectInfo.InpositionAddressIsBool == true ? DataType.Output : DataType.Holding;
        var readRes = _commService.Read(ProjectInfo.InpositionAddress, dataType);

        if (!readRes.IsSuccess)
        {
            System.Windows.MessageBox.Show(
                $"【写入到位信号】-> 读取到位地址" + ProjectInfo.InpositionAddress + "的值失败:" + readRes.Message);
            return;
        }

        if (readRes.Content == null)
        {
            System.Windows.MessageBox.Show($"【写入到位信号】-> 读取到位地址" + ProjectInfo.InpositionAddress + "的值为空");
            return;
        }

        object newValue;
        if (dataType == DataType.Output)
        {
            // A boolean in-position signal is inverted. A numeric one is written as 0 if it
            // currently equals InpositionVal, otherwise as InpositionVal, so repeated presses
            // toggle a simulated arrival.
            newValue = !bool.Parse(readRes.Content.ToString());
            _commService.Write(ProjectInfo.InpositionAddress, (bool)newValue);
        }
        else
        {
            if (string.IsNullOrEmpty(ProjectInfo.InpositionVal))
            {
                System.Windows.MessageBox.Show($"【写入到位信号】-> 读取到位地址值为空");
                return;
            }

            // The comparison is on text, so a register value of 1 matches an InpositionVal of "1"
            // but not "01".
            newValue = readRes.Content.ToString() == ProjectInfo.InpositionVal
                ? 0
                : int.Parse(ProjectInfo.InpositionVal);
            // The value is written as a short, so InpositionVal must fit -32768 to 32767.
            _commService.Write(ProjectInfo.InpositionAddress, (short)(int)newValue);
        }
    });
}
