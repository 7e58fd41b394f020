/*
 * Works out a virtual id, a tray and a layer for each qualifying process context, then looks up
 * the recipe's angle, flip and rotate values and publishes the context for writing to the PLC.
 * Tray and flow-line snapshots arrive through Prism events and are kept as deep copies, which the
 * ProcessEvent handler copies again before it counts modules per tray. The layer comes from tray
 * counts or queue info. It is checked against a static cache of each tray's previous layer and
 * recomputed from fresh snapshots after a delay when it does not follow on. Each result is saved
 * as a VirtualIdRecord, which later runs read to bind virtual ids that arrive without a tray.
 */
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Types;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Records;
using Prirelin.Net.Repositories;
using System.Collections.Concurrent;
using System.Windows;
using Apewer;
using Cores.Extensions;
using Cores.Ioc;
using Prism.Events;
using Application.Share.Events;
using Application.Share.Loggers;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
namespace Application.GradingModule.ViewModels;


/// <summary>
/// 表示配方计算和进行写入PLC的ViewModel类
/// </summary>
public class IngredientViewModel : ObservableObject
{
    /// <summary>
    /// Deep copy of the context being processed in the current run. GetNextQueueLayer also reads it
    /// for the barcode in its log lines.
    /// </summary>
    private ProcessContext? _context;
    private ProjectConfig? _project;
    /// <summary>
    /// Gates the whole handler: with no project the run stops at once. The event filter also reads
    /// MesRequestEnabled and ScannerEnabled from it.
    /// </summary>
    public ProjectConfig? ProjectData
    {
        get => _project;
        set
        {
            if (Equals(_project, value)) return;
            _project = value;
            OnPropertyChanged(nameof(ProjectData));
        }
    }
    /// <summary>
    /// Virtual, TrayNo, Layer, AngleVal, FlipVal and RotateVal only mirror the latest run's results
    /// for the view. They are set only by the ProcessEvent handler and raise PropertyChanged only
    /// on an ordinal change.
    /// </summary>
    private string? _virtual;

    public string? Virtual
    {
        get => _virtual;
        set
        {
            if (string.Equals(_virtual, value, StringComparison.Ordinal)) return;
            _virtual = value;
            OnPropertyChanged(nameof(Virtual));
        }
    }

    private string? _trayNo;

    public string? TrayNo
    {
        get => _trayNo;
        set
        {
            if (string.Equals(_trayNo, value, StringComparison.Ordinal)) return;
            _trayNo = value;
            OnPropertyChanged(nameof(TrayNo));
        }
    }

    private string? _layer;

    public string? Layer
    {
        get => _layer;
        set
        {
            if (string.Equals(_layer, value, StringComparison.Ordinal)) return;
            _layer = value;
            OnPropertyChanged(nameof(Layer));
        }
    }

    private string? _angleVal;

    public string? AngleVal
    {
        get => _angleVal;
        set
        {
            if (string.Equals(_angleVal, value, StringComparison.Ordinal)) return;
            _angleVal = value;
            OnPropertyChanged(nameof(AngleVal));
        }
    }

    private string? _flipVal;

    public string? FlipVal
    {
        get => _flipVal;
        set
        {
            if (string.Equals(_flipVal, value, StringComparison.Ordinal)) return;
            _flipVal = value;
            OnPropertyChanged(nameof(FlipVal));
        }
    }

    private string? _rotateVal;

    public string? RotateVal
    {
        get => _rotateVal;
        set
        {
            if (string.Equals(_rotateVal, value, StringComparison.Ordinal)) return;
            _rotateVal = value;
            OnPropertyChanged(nameof(RotateVal));
        }
    }

    /// <summary>
    /// Static, so it is shared by every instance. It maps a tray number to the layer last assigned
    /// on that tray and is the reference for the layer check in the retry loop.
    /// </summary>
    private static ConcurrentDictionary<int, int> _layerCache = new ConcurrentDictionary<int, int>();


    /// <summary>
    /// Replaced wholesale by the GradingEvent and FlowLineNodeEvent handlers. The ProcessEvent
    /// handler deep-copies both lists again, so a snapshot that arrives mid-run does not change the
    /// counts in use until a retry reloads them.
    /// </summary>
    private List<TrayInfo> _trayInfos = new List<TrayInfo>();
    private List<VirtualInfo> _virtualInfos = new List<VirtualInfo>();
    /// <summary>
    /// The subscriptions with true keep strong references, so these handlers stay alive with the
    /// view model. While ProjectData is null, `ProjectData?.MesRequestEnabled == false` is false,
    /// so the filter lets only GradingProcess contexts through.
    /// </summary>
    public IngredientViewModel()
    {
        ProjectData = ProjectInfo.Project;
        PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Subscribe(() =>
        {
            ProjectData = ProjectInfo.Project;
            if (ProjectData == null)
            {
                // Falls back to asking ProjectInfo to reload when the shared project is still
                // empty after the update event.
                ProjectData = ProjectInfo.OnUpdateProject();
            }
        });
        PrismProvider.EventAggregator.GetEvent<GradingEvent>().Subscribe((trays) =>
        {
            _trayInfos = trays.DeepCopy();
        }, true);
        PrismProvider.EventAggregator.GetEvent<FlowLineNodeEvent>().Subscribe((virs) =>
        {
            _virtualInfos = virs.DeepCopy();
        }, true);
        // Handles the read barcode with MES off (PLC read, or the scanner's PlateFinished) and GradingProcess, a tray given by MES or the operator (see the filter below). It runs the
        // whole calculation synchronously and publishes the next step itself.
        PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Subscribe((context) =>
        {
            try
            {
                if (ProjectData == null)
                {
                    LoggerService.LoggerInfo("【配方】未配置项目，停止流程", null, message2: "【Ingre】The project is not enabled and stop work flow");
                    return;
                }
                _context = context.DeepCopy();
                var virs = _virtualInfos.DeepCopy();
                // Sorting by TrayNo lets the code index a tray as TrayNo - 1, for example tray 3
                // at position 2. This holds only while tray numbers run from 1 with no gaps.
                var trays = _trayInfos.OrderBy(m => m.TrayNo).ToList().DeepCopy();
                if (trays == null || trays.Count == 0)
                {
                    LoggerService.LoggerInfo("【配方】分档信息未配置", null, message2: "【Ingre】Grading info is not configured");
                    return;
                }
                //从数据记录里面查询到最相近的虚拟号
                var latest = PrismProvider.DB.Queryable<VirtualIdRecord>().OrderByDescending(m => m.CreateTime).First();
                // The next id follows the newest record and wraps within 1..9999. For example, 42
                // gives 43, 9999 gives 1, and no record gives 2.
                _context.VirtualId = (latest == null ? 1 : latest.VirId) % 9999 + 1;
                Logger.Write("Application.GradingModule", nameof(IngredientViewModel), $"Current Barcode = {_context.Barcode}");
                //保存分配的虚拟号 ,用于Barcode没读取上的备用虚拟号

                if (EapConfig.FlowLineReservePreviousVid)
                { //如果有启用保留上次虚拟号，则进行读取上次虚拟的Barcode和越拟号
                    // When the saved barcode matches this one, its saved id is reused instead of
                    // the newly derived one. This lets the same barcode read twice in a row keep
                    // its virtual id.
                    if (EapConfig.LoadPreviousVid(out string previousBarcode, out int previousVid))
                    {
                        Logger.Write("Application.GradingModule", nameof(IngredientViewModel), $"Previous Barcode = {previousBarcode}", $"Previous VID = {previousVid}");
                        if (previousBarcode == _context.Barcode)
                        {
                            // Math.Max keeps the id at 1 or above; a saved 0 becomes 1.
                            _context.VirtualId = Math.Max(previousVid, 1);
                        }
                    }
                    
                    // Saves the pair on every run, so the next comparison is always against the
                    // barcode processed just before.
                    EapConfig.SavePreviousVid(_context.Barcode, _context.VirtualId);
                   
                }
                //将虚拟号推入流程上下文
                Virtual = _context.VirtualId.ToString();
                LoggerService.LoggerInfo($"【配方】分配虚拟号:{_context.VirtualId}", _context.Barcode, message2: $"【Ingre】Asignned Virtual Id is {_context.VirtualId}");
                //开始计算

                var max_count = ProjectData.LayerFailedCount == 0 ? 10 : ProjectData.LayerFailedCount;
                for (int k = 0; k < max_count; k++)
                {

                    LoggerService.LoggerInfo($"【配方】[{k+1}/[{max_count}]]开始汇总虚拟号到分档机的数量中",
                                       null, message2: $"【Ingre】[{k}/[{max_count}]] count");
                    //先把实际发生数量统计
                    if (virs != null && virs.Count > 0)
                    {
                        // DistinctBy keeps the first entry per VirtualId, so each virtual id adds
                        // at most one to a tray's count.
                        var list = virs.DistinctBy(m => m.VirtualId).ToList();
                        LoggerService.LoggerInfo($"【配方】虚拟号数量: {list.Count}", null, message2: $"【Ingre】 vir count {list.Count}");
                        foreach (var vir in list)
                        {
                            try
                            {

                                // Id 0 is skipped and never counted.
                                if (vir.VirtualId == 0) continue;
                                // A virtual id without a tray in the live snapshot is bound
                                // through the record saved when that id was assigned. Ids with no
                                // record are not counted.
                                if (vir.TrayNo <= 0)
                                {
                                    ////如果本次虚拟集合中没有获取；则去数据库中查询绑定的信息
                                    var bind_info = PrismProvider.DB.Queryable<VirtualIdRecord>().First(m => m.VirId == vir.VirtualId);
                                    if (bind_info == null)
                                    {
                                        continue;
                                    }
                                    vir.TrayNo = bind_info.TrayNo;
                                    vir.Layer = bind_info.Layer;
                                }

                                // Each virtual id still on the flow line adds one to its tray's
                                // FlowLineCount. A tray number outside the list throws, and the
                                // inner catch logs it and moves on to the next id.
                                trays[vir.TrayNo - 1].FlowLineCount += 1;
                            }
                            catch (Exception ex)
                            {
                                LoggerService.LoggerInfo($"【配方】查询虚拟号出错:{ex.Message}",
                                    _context.Barcode, message2: $"【Ingre】Query virtual id error:  {ex.Message}");
                            }

                        }
                    }

                    LoggerService.LoggerInfo($"【配方】挡位信息数量:{trays.Count}, 数据:{trays.ToJson()}", null,
                        message2: $"【Ingre】Tray count:{trays.Count}, data :{trays.ToJson()}");

                    // For a read barcode (MES off), the first tray not marked Full is chosen. If every
                    // tray is full, tray 1 is used. With GradingProcess (MES or manual grading), the TrayNo already in the
                    // context is kept.
                    if (_context.CurrentEvent != ProcessEventType.GradingProcess)
                    {
                        // Tray 1 is set first, so it remains the choice when the loop finds no
                        // tray that is not Full.
                        _context.TrayNo = 1;
                        var json = JsonConvert.SerializeObject(trays);
                        LoggerService.LoggerInfo("【配方】组件数量数据:" + json, _context.Barcode, message2: "【Ingre】Module quality data: " + json);
                        foreach (var g in trays)
                        {
                            if (g.Full == false)
                            {
                                LoggerService.LoggerInfo($"【配方】分配的档位号:{g.TrayNo}，流水线数量:{g.FlowLineCount}, 分档机数量:{g.ActCount}, 分档机设定数量:{g.MaxCount}, 组件累加数量:{g.SumCount}", _context.Barcode, message2: $"【Ingre】Assignned tray no :{g.TrayNo}，flowline quality:{g.FlowLineCount}, grading quality:{g.ActCount}, grading setting quality:{g.MaxCount}, accumulated quality:{g.SumCount}");
                                _context.TrayNo = g.TrayNo;
                                break;
                            }
                        }
                        LoggerService.LoggerInfo($"【配方】最终分配档位号:{_context.TrayNo}", _context.Barcode, message2: "【Ingre】Last valid tray no: " + json);
                    }
                    TrayNo = _context.TrayNo.ToString();
                    LoggerService.LoggerInfo("【配方】档位号:" + TrayNo, _context.Barcode, message2: "【Ingre】Grading no: " + TrayNo);
                    // Zero-based index of the chosen tray in the sorted snapshot.
                    var trayIndex = _context.TrayNo - 1;
                    if (trays.Count < _context.TrayNo)
                    {
                        LoggerService.LoggerInfo($"【配方】分档数据数量:{trays.Count}, 托位号{TrayNo}，数量不合理", _context.Barcode, message2: $"【Ingre】Grding count:{trays.Count}, Layer no {TrayNo}，so the quality is not correct");
                        // Goes straight to the next attempt, without the snapshot reload and delay
                        // further down.
                        continue;
                    }

                    // With queue grading, the layer follows the queue count. Otherwise it follows
                    // the tray's SumCount, for example SumCount 4 with MaxCount 5 gives layer 5,
                    // and SumCount 5 gives layer 1.
                    _context.Layer = ProjectData.QueueGradingEnabled ? GetNextQueueLayer(_context.TrayNo, trays[trayIndex].MaxCount) : GetNextLayer(trays[trayIndex].SumCount, trays[trayIndex].MaxCount);
                    //添加校验，如果本次层号和上一次的层号不同，则继续读取PLC的数据
                    if (!_layerCache.TryGetValue(_context.TrayNo, out var p_layer))
                    {
                        // A tray with no cached layer has nothing to compare against, so the first
                        // result is accepted.
                        break;
                    }
                    // The expected layer follows the cached one. For example, cached 3 with
                    // MaxCount 5 expects 4, and cached 5 expects 1.
                    var next_layer = GetNextLayer(p_layer, trays[trayIndex].MaxCount);
                    if (next_layer == _context.Layer)
                    {
                        //分层成功了，不需要继续重试
                        break;
                    }
                    // Reloads both snapshots from the fields the event handlers keep replacing.
                    // Clear and AddRange refill the same local lists that the next attempt reads.
                    virs?.Clear();
                    virs?.AddRange(_virtualInfos.DeepCopy());
                    trays.Clear();
                    trays.AddRange(_trayInfos.OrderBy(m => m.TrayNo).ToList().DeepCopy());
                    LoggerService.LoggerInfo($"【配方】分层失败 --> 档位号:{TrayNo}的上次层号为【{_layerCache[_context.TrayNo]}】, 本次层号应该为【{next_layer}】，实际计算层号为【{_context.Layer}】", _context.Barcode, message2: $"【Ingre】Grading failed --> Tray no:{TrayNo} has layer【{_layerCache[_context.TrayNo]}】, and this time layer shall be【{next_layer}】，however, this time layer【{_context.Layer}】is not corrent");
                    LoggerService.LoggerInfo($"【配方】本次[{k + 1}/{max_count}]分层失败，重新读取数量信息，等待1秒后，再次计算层号", _context.Barcode, message2: $"【Ingre】Layer no [{k + 1}/{max_count}] is invalid，it will calculate again after waiting 1 seconds");
                    // A LayerFailedDelayMs of 0 means 1000 ms. Wait blocks the thread that
                    // published the event for the whole delay.
                    Task.Delay(ProjectData.LayerFailedDelayMs == 0 ? 1000 : ProjectData.LayerFailedDelayMs).Wait();

                }
                // After the loop, the last computed layer is used even when every attempt failed
                // the check.
                Layer = _context.Layer.ToString();

                //构造推送参数
                LoggerService.LoggerInfo($"【配方】最终层号为【{Layer}】 (当前挡位的总数量:{trays[_context.TrayNo - 1].SumCount})", _context.Barcode, message2: $"【Ingre】Last valid layer is【{Layer}】 (Current tray total quality: {trays[_context.TrayNo - 1].SumCount})");

                // Records the layer just assigned, so the next module for this tray is checked
                // against it.
                if (_layerCache.Keys.Contains(_context.TrayNo))
                {
                    _layerCache.AddOrUpdate(_context.TrayNo, _context.Layer, (key, val) => { return _context.Layer; });
                }
                else
                {
                    _layerCache.TryAdd(_context.TrayNo, _context.Layer);
                }
                // Missing recipes show a modal message box and publish Stop. The other
                // configuration checks below only log and return, so no next process is published
                // from this handler.
                if (ProjectData.Ingredients == null || ProjectData.Ingredients.Count() == 0)
                {
                    LoggerService.LoggerInfo("【配方】未获取到配方信息", _context.Barcode, message2: "【Ingre】Find no ingredient info");
                    MessageBox.Show("【配方】未获取到配方信息", "无配方提醒");
                    _context.SetNextProcess(ProcessEventType.Stop);

                    LoggerService.LoggerInfo("【配方】处理完毕，结束本次流程", _context.Barcode, message2: "【Ingre】Process done");
                    PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(_context);
                    return;
                }

                if (ProjectData.GradingTrays == null || ProjectData.GradingTrays.Count() == 0)
                {
                    LoggerService.LoggerInfo("【配方】未获取分档配置信息", _context.Barcode, message2: "【Ingre】Find no grading configured info");
                    return;
                }
                if (ProjectData.GradingDevice2Enabled)
                {
                    if (ProjectData.Grading2Trays == null || ProjectData.Grading2Trays.Count() == 0)
                    {
                        LoggerService.LoggerInfo("【配方】未获取分档配置【2】信息", _context.Barcode, message2: "【Ingre】Find no grading 【2】configured info");
                        return;
                    }
                }
                // Recipes are indexed by layer, so layer 1 uses the first entry.
                var ingredientIndex = _context.Layer - 1;
                if (ingredientIndex > 100)
                {
                    ingredientIndex = 1;
                }
                var ingredientCount = ProjectData.Ingredients.Count();
                if (ingredientIndex >= ingredientCount)
                {
                    LoggerService.LoggerInfo($"【配方】获取层号[{_context.Layer}]大于配方数量【{ingredientCount}】", _context.Barcode, message2: $"【Ingre】The layer [{_context.Layer}] is larger than configured count【{ingredientCount}】in ingredient");
                    return;
                }
                var ingredient = ProjectData.Ingredients[ingredientIndex];
                LoggerService.LoggerInfo($"【配方】获取层号[{_context.Layer}]的配方成功", _context.Barcode, message2: $"【Ingre】Query ingredient for layer [{_context.Layer}] successfully");

                // Trays number across both grading devices. With 8 trays on device 1, tray 10
                // gives index 9, then 9 - 8 = 1, which is the second tray of device 2.
                var trayNoIndex = _context.TrayNo - 1;
                var grading = new GradingTray();
                var tCount = ProjectData.GradingTrays.Count();
                if (trayNoIndex < tCount)
                {
                    grading = ProjectData.GradingTrays[trayNoIndex];
                }
                else
                {
                    if (ProjectData.GradingDevice2Enabled == false)
                    {
                        LoggerService.LoggerInfo($"【配方】获取挡位[{_context.TrayNo}]忽略配方失败，因为挡位大于分档机的挡位配置数量[{tCount}]", _context.Barcode, message2: $"【Ingre】Query tray no [{_context.TrayNo}]'s ignore info failed ，for the tray no is larger than grading configued count [{tCount}]");
                        return;
                    }

                    var t2Count = ProjectData.Grading2Trays.Count();
                    trayNoIndex -= tCount;
                    if (trayNoIndex >= t2Count)
                    {
                        LoggerService.LoggerInfo($"【配方】获取挡位[{_context.TrayNo}]忽略配方失败，因为挡位大于分档机的挡位【2】配置数量[{t2Count}]", _context.Barcode, message2: $"【Ingre】Query tray no [{_context.TrayNo}] ignore info failed，for the tray no is larger than grading【2】configued count [{t2Count}]");
                        return;
                    }
                    grading = ProjectData.Grading2Trays[trayNoIndex];
                }

                LoggerService.LoggerInfo($"【配方】获取挡位[{_context.TrayNo}]忽略配方成功 -> {(grading.IsIgnore ? "是忽略挡位" : "不是忽略挡位")}", _context.Barcode, message2: $"【Ingre】Tray No [{_context.TrayNo}] is -> {(grading.IsIgnore ? "NG tray" : "not NG tray")}");

                //护角
                if (grading.IsIgnore && grading.IsAngle == false)
                {
                    _context.IngredientAngle = ProjectData.AngleNgCmd;
                    LoggerService.LoggerInfo("【配方】当前挡位为NG挡位，不包护角", _context.Barcode, message2: "【Ingre】The current tray is for NG module and will not angling");
                }
                else
                {
                    _context.IngredientAngle = ingredient.Angle;
                    LoggerService.LoggerInfo("【配方】护角值:" + _context.IngredientAngle, _context.Barcode, message2: "【Ingre】Corner value is " + _context.IngredientAngle);
                }

                AngleVal = _context.IngredientAngle;

                //翻转
                if (ProjectData.FlipEnabled)
                {
                    _context.IngredientFlip = grading.IsIgnore && grading.IsFlip == false ? ProjectData.FlipNgCmd : ingredient.Flip;
                    LoggerService.LoggerInfo("【配方】翻转值:" + _context.IngredientFlip, _context.Barcode, message2: "【Ingre】 Flip value is " + _context.IngredientFlip);
                    FlipVal = _context.IngredientFlip;
                }

                //旋转
                if (ProjectData.RotateEnabled)
                {
                    _context.IngredientRotate = grading.IsIgnore && grading.IsRotate == false ? ProjectData.RotateNgCmd : ingredient.Rotate;
                    LoggerService.LoggerInfo("【配方】旋转值:" + _context.IngredientRotate, _context.Barcode, message2: "【Ingre】rotate value is " + _context.IngredientRotate);
                    RotateVal = _context.IngredientRotate;
                }


                //将虚拟号对应的层号、挡位和Barcode存入数据库
                if (PrismProvider.DB.Insertable(new VirtualIdRecord()
                {
                    Barcode = _context.Barcode,
                    TrayNo = _context.TrayNo,
                    Layer = _context.Layer,
                    VirId = _context.VirtualId
                }).ExecuteCommand() == 0)
                {
                    LoggerService.LoggerInfo("【配方】保存虚拟号失败", _context.Barcode, message2: "【Ingre】save virtual id failed");
                }
                // FeedbackProcess hands the values to the flow line, which writes them to the PLC; this
                // handler's filter does not pick the published context up again.
                _context.SetNextProcess(ProcessEventType.FeedbackProcess);
                LoggerService.LoggerInfo("【配方】处理完毕，开始写入数据", _context.Barcode, message2: "【Ingre】Process done and start to write data to plc");
                PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(_context);
            }
            catch (Exception ex)
            {
                // Errors are only logged. No next process is published, so the flow gets no step
                // from this run.
                LoggerService.LoggerInfo("【配方】出错:" + ex.Message, _context?.Barcode ?? string.Empty, message2: "【Ingre】error: " + ex.Message);
            }
        }, arg => arg.CurrentEvent == ProcessEventType.GradingProcess || ProjectData?.MesRequestEnabled == false && (arg.CurrentEvent == ProcessEventType.PlateFinished || arg.CurrentEvent == ProcessEventType.ReadBarcodeProcess && !ProjectData.ScannerEnabled));
    }

    /// <summary>
    /// Adds one to the count and wraps by subtracting maxCount once. For example, count 5 with
    /// maxCount 5 gives 1, and count 2 gives 3. A maxCount of 0 means no wrap, so the result is
    /// count + 1.
    /// </summary>
    private int GetNextLayer(int count, int maxCount)
    {
        //层号从1开始
        var val = count + 1;
        if (maxCount == 0)
            return val;

        val = val > maxCount ? val - maxCount : val;

        return val;
    }

    /// <summary>
    /// Uses the queue's stored layer plus one, wrapped once by maxCount. For example, queue layer 4
    /// with maxCount 5 gives 5, and queue layer 5 gives 1. A tray with no queue info starts at
    /// layer 1, which is logged.
    /// </summary>
    private int GetNextQueueLayer(int trayNo, int maxCount)
    {
        var info = QueueGradingInfo.GetTrayInfo(trayNo);
        var val = (info?.Layer ?? 0) + 1;
        val = val > maxCount ? val - maxCount : val;

        if (info == null)
        {
            LoggerService.LoggerInfo($"【配方】托位号{trayNo}为查询到队列信息!", _context?.Barcode ?? string.Empty, nameof(GetNextQueueLayer), $"【Ingre】Find no queue info for tray no {trayNo}!");
        }
        else
        {
            LoggerService.LoggerInfo($"【配方】托位号{trayNo}的队列数量为:{info.Layer}, 计算层号为:{val}", _context?.Barcode ?? string.Empty, nameof(GetNextQueueLayer), $"【Ingre】Tray no is {trayNo} and queue quality is {info.Layer}, with calcualted layer is {val}");
        }
        return val;
    }
}
