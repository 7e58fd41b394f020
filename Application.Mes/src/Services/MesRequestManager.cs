/*
 * Turns each incoming module barcode into a grading tray number by asking the MES over HTTP, then
 * moves the module's process on. The constructor wires three Prism subscriptions. Grading-tray
 * state and flow-line nodes are cached in fields as they are published. The process handler reads
 * those caches to build a MesRequest, posts it with up to three attempts, and picks a tray from
 * the MES position list. With several candidates it either prefers the fullest non-full tray or,
 * in multi-side mode, calls GetMainASideTrayNo or GetMainBSideTrayNo, which balance picks between
 * the A and B sides with two counters kept across modules.
 */
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Consts;
using Application.Share.Events;
using Application.Share.Types;
using Cores.Https;
using Cores.Extensions;
using Cores.Ioc;
using Prirelin.Net.Entities.Projects;
using Application.Share.Loggers;
using Mapster;
using Application.Mes.Models;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Collections.Concurrent;


namespace Application.Mes.Services
{
    /// <summary>
    /// All behaviour hangs off the subscriptions made in the constructor; the two side-selection
    /// methods are private helpers called only from the process handler, after it has set _project.
    /// </summary>
    [ExportedService(AutoIntilize = true)]
    public class MesRequestManager
    {
        private readonly IHttpApiInvoker _httpApiInvoker;
        /// <summary>
        /// Latest tray list from GradingEvent, replaced as a whole on each publish. The handler
        /// reads it to build the request and the context's TrayInfos, and in normal grading to get
        /// each tray's MaxCount by position in TrayNo order.
        /// </summary>
        private List<TrayInfo> _trayInfos = new();
        /// <summary>
        /// Flow-line nodes deduplicated by VirtualId. They are sent with the request only when
        /// queue grading is off, and the same list reference is put on the context.
        /// </summary>
        private List<VirtualInfo> _virtualInfos = new();
        /// <summary>
        /// Re-read from ProjectInfo.Project at the start of each module. The side helpers read
        /// GradingTrays, Grading2Trays, ASideQty and BSideQty from it, so they rely on the handler
        /// having set it first.
        /// </summary>
        private ProjectConfig? _project;
        /// <summary>
        /// Copy of the context of the module being handled; it is changed throughout the handler
        /// and is the object republished at the end.
        /// </summary>
        private ProcessContext? _processContext;
        /// <summary>
        /// Count of consecutive A-side picks in multi-side mode, kept across modules. Reaching
        /// ASideQty resets the B counter to 0, and reaching BSideQty resets this one, which makes
        /// the sides take turns in blocks.
        /// </summary>
        private uint _aSideQtyTemp;
        /// <summary>
        /// B-side counterpart of _aSideQtyTemp, raised by one on each B-side pick.
        /// </summary>
        private uint _bSideQtyTemp;
        /// <summary>
        /// Held for the whole handling of one module, so a module that comes meanwhile waits and
        /// never shares _processContext or the side counters with it.
        /// </summary>
        private readonly Lock _requestLock = new();

        /// <summary>
        /// Only registers subscriptions; nothing runs until events are published. The true
        /// arguments ask Prism to keep strong references to the handlers, so they stay subscribed
        /// while the event aggregator lives.
        /// </summary>
        public MesRequestManager(IHttpApiInvoker httpApiInvoker)
        {
            _httpApiInvoker = httpApiInvoker;
            //订阅托盘分档状态
            PrismProvider.EventAggregator.GetEvent<GradingEvent>().Subscribe(trays =>
            {
                // Replaces the cache as a whole with DeepCopy of the payload. No ThreadOption is
                // given, so this runs on the publishing thread and does not take _requestLock.
                _trayInfos = trays.DeepCopy();
            }, true);

            PrismProvider.EventAggregator.GetEvent<FlowLineNodeEvent>().Subscribe(virs =>
            {
                var nodes = virs.DeepCopy();
                // A null or empty payload empties the cache in place, keeping the same list
                // object.
                if(nodes == null || nodes.Count == 0)
                {
                    _virtualInfos.Clear();
                    return;
                }
                List<VirtualInfo> virtualInfoTemps = new();
                
                // Keeps the first node for each VirtualId in published order. For example, ids 4,
                // 7, 4 give a list of 4 and 7 that holds the first 4's data. The Count scan makes
                // this quadratic in the number of nodes.
                foreach (var item in nodes)
                {
                    if(virtualInfoTemps.Count(m => m.VirtualId == item.VirtualId) <= 0)
                    {
                        virtualInfoTemps.Add(item);
                    }
                }

                // The new list is put in the field only once it is complete, so a reader of the
                // field never sees it half built.
                _virtualInfos = virtualInfoTemps;
            }, true);

            // This runs on a Prism background thread, with MES on, for the read barcode: the flow line's
            // PLC read (ReadBarcodeProcess) or the scanner's (PlateFinished). It hands on GradingProcess or
            // TrayErrorWait, which the filter does not match. Modules are handled one at a time.
            PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Subscribe(context =>
            {
                // Scope of a System.Threading.Lock, released when the lambda exits by any path.
                // Each return below therefore leaves the lock with no extra code.
                using var _ = _requestLock.EnterScope();
                _processContext = context.DeepCopy();
                // Starts at NoneTrayNo, so any path that never assigns a tray is routed to
                // TrayErrorWait after the loop.
                _processContext.TrayNo = ShareConsts.NoneTrayNo;
                MesResponse? mesResponse = null;
                try
                {
                    // Re-read per module, so configuration changes apply from the next barcode on.
                    // The three checks below return without publishing, so the module is not moved
                    // to any next process.
                    _project = ProjectInfo.Project;
                    if (_project is null)
                    {
                        LoggerService.LoggerInfo("【MES】未配置项目, 停止流程", enMessage: "【MES】No project configured");
                        return;
                    }

                    if (string.IsNullOrEmpty(_project.MesRequestUrl))
                    {
                        LoggerService.LoggerInfo("【MES】未配置Mes请求Url", enMessage: "【MES】Url is empty");
                        return;
                    }

                    if (string.IsNullOrEmpty(_project.Line))
                    {
                        LoggerService.LoggerInfo("【MES】未配置Mes请求线别", enMessage: "【MES】Line is empty");
                        return;
                    }


                    LoggerService.LoggerInfo("【MES】获取到Mes分档事件, 开始请求Mes", enMessage: "【MES】Begin to request MES info via http");

                    MesRequest? mesRequest = null;
                    // Up to three attempts. A null response waits 1 s before the next one. An
                    // exception or an unparsable single tray number retries at once. An empty
                    // fullPosition or a fully handled response leaves by break. mesResponse holds
                    // what the latest attempt got, and that decides the routing after the loop.
                    for (int i = 0; i < 3; i++)
                    {
                        try
                        {
                            // Queue grading takes its tray list from QueueGradingInfo and sends no
                            // virtual nodes. Otherwise the cached trays are sent sorted by TrayNo,
                            // together with the cached nodes.
                            if(_project.QueueGradingEnabled)
                            {
                                mesRequest = new(_processContext.Barcode ?? string.Empty, _project.Line, QueueGradingInfo.GetTrayInfos());
                            }
                            else
                            {
                                mesRequest = new(_processContext.Barcode ?? string.Empty, _project.Line, _trayInfos.OrderBy(m => m.TrayNo).ToList(), _virtualInfos);
                            }

                            // The context gets the cached trays even in queue grading mode, where
                            // the request was built from a different list.
                            _processContext.TrayInfos = new ConcurrentBag<TrayInfo>(_trayInfos);
                            _processContext.VirtualInfos = _virtualInfos;

                            LoggerService.LoggerInfo($"【MES】请求档位信息:{mesRequest.ToJson()}",
                                enMessage: $"【MES】Reques info: {mesRequest.ToJson()}");

                            // mesResponse is still null when this break leaves the loop, so the
                            // failure block after the loop also runs. It replaces this Description
                            // with its own text and publishes TrayErrorWait.
                            if (mesRequest.fullPosition is null || mesRequest.fullPosition.Count == 0)
                            {
                                LoggerService.LoggerInfo($"【MES】MesRequest请求档位信为空", enMessage: "【MES】Mes provided Tray info is empty");
                                _processContext.Description = "【MES】Mes provided Tray info is empty";
                                _processContext.SetNextProcess(ProcessEventType.TrayErrorWait);
                                break;
                            }

                            // Blocks the background thread until the POST completes. It uses the
                            // constructor parameter captured by the lambda, which is the same
                            // instance stored in _httpApiInvoker.
                            var httpRespone = httpApiInvoker.InvokePostApi(_project.MesRequestUrl, mesRequest).GetAwaiter().GetResult();
                            mesResponse = httpRespone is null ? null : httpRespone.ConvertStringByJson<MesResponse>();
                            if (mesResponse is null)
                            {
                                LoggerService.LoggerInfo($"【MES】请求档位信返回值为空",
                                    enMessage: "【MES】Http response is empty");
                                // Only the null-response case pauses. With three attempts this
                                // adds at most about 3 s.
                                Task.Delay(1000).Wait();
                                continue;
                            }

                            LoggerService.LoggerInfo($"【MES】请求档位信息结果:{httpRespone}",
                                enMessage: $"【MES】Http response: {httpRespone}");

                            // A response without data throws here, and the inner catch logs that
                            // as a failed attempt.
                            var traylist = mesResponse.data.sep_pos_list;

                            LoggerService.LoggerInfo($"【MES】托位号集合: {JsonConvert.SerializeObject(traylist)}",
                                enMessage: $"【MES】Traylist: {JsonConvert.SerializeObject(traylist)}");

                            if (traylist is not null && traylist.Count > 0)
                            {
                                // A single position is taken as it is, in every grading mode, with
                                // no fullness check.
                                if(traylist.Count == 1)
                                {
                                    var traystr = traylist[0];
                                    var trayNoNew = int.TryParse(traystr, out int parsedNo) ? parsedNo : -1;
                                    if (trayNoNew == -1)
                                    {
                                        LoggerService.LoggerInfo($"【MES】托位号:{traystr} 转换为整型值失败！", enMessage: "【MES】Tray No."+traystr+" is invalid");
                                        // continue starts the next attempt, which rebuilds and
                                        // reposts the whole request.
                                        continue;
                                    }
                                    _processContext.TrayNo = trayNoNew;
                                    LoggerService.LoggerInfo($"【分档】分配唯一MES提供的托位号:{trayNoNew} ",
                                        enMessage: $"【MES】assign only one mes provide tray no.{trayNoNew}");
                                }
                                else
                                {
                                    //普通分档
                                    if (_project.NormalMode || (!_project.NormalMode && !_project.MulSideMode))
                                    {
                                        // The condition reduces to NormalMode || !MulSideMode, so
                                        // multi-side selection runs only when NormalMode is off
                                        // and MulSideMode is on.
                                        LoggerService.LoggerInfo($"【MES】进入普通分档模式", enMessage: "【MES】Start normal grading mode");
                                        int trayNo = -1;
                                        int maxquantity = 0;
                                        bool tempisfull = false;
                                        // Takes the first valid tray. It moves to a later tray
                                        // only if that tray is not full and either the held tray
                                        // is full or the new one holds more modules. Ties keep the
                                        // earlier tray, and if all are full the first one stays.
                                        // Example with MaxCount 10: positions 3, 5, 7 holding 10,
                                        // 4, 6 give 3 (full), then 5 (held tray full), then 7 (6 >
                                        // 4), so TrayNo ends as 7.
                                        foreach (var tray in traylist)
                                        {
                                            // A tray numbered n is read at index n-1 of both
                                            // fullPosition and the TrayNo-sorted _trayInfos. A
                                            // number of 0, or one past either list, throws, and
                                            // the inner catch turns that into another attempt.
                                            var trayNoNew = int.TryParse(tray, out int parsedNo) ? parsedNo : -1;
                                            if (trayNoNew == -1)
                                            {
                                                LoggerService.LoggerInfo($"【MES】托位号:{tray} 转换为整型值失败！", enMessage: "【MES】Tray No."+tray+" is invalid");
                                                continue;
                                            }
                                            //实际当前托盘的数量
                                            var curquantity = mesRequest.fullPosition[trayNoNew - 1].quantity;
                                            //托盘的最大值
                                            var maxCountNew = _trayInfos
                                                .OrderBy(m => m.TrayNo)
                                                .ToList()[trayNoNew - 1].MaxCount;
                                            //当前档位的满托的状态
                                            var curisfull = curquantity >= maxCountNew;
                                            LoggerService.LoggerInfo($"【MES】托位号:{tray} 当前数量为:{curquantity},最大数量为:{maxCountNew},是否满托:{curisfull}",
                                                enMessage: $"【MES】Tray no:{tray}, current quality: {curquantity}, maximium quality:{maxCountNew}, full: {curisfull}");
                                            // trayNo only marks that the first valid tray has been
                                            // seen; the chosen tray is kept in
                                            // _processContext.TrayNo.
                                            if (trayNo == -1)
                                            {
                                                //第一次赋值前需要记录的数值
                                                trayNo = trayNoNew;
                                                _processContext.TrayNo = trayNoNew;
                                                maxquantity = curquantity;
                                                tempisfull = curisfull;
                                                LoggerService.LoggerInfo($"【分档】第一次分配临时托位号:{trayNoNew} ",
                                                    enMessage: $"【MES】Temporary tray no: {trayNoNew}");
                                            }
                                            //上一档满托,当前不满托,重新分档
                                            else if (tempisfull && !curisfull)
                                            {
                                                // tempisfull is only ever cleared after the first
                                                // tray. Once a non-full tray is held, later trays
                                                // are compared by quantity only.
                                                tempisfull = false;
                                                _processContext.TrayNo = trayNoNew;
                                                maxquantity = curquantity;
                                                LoggerService.LoggerInfo($"【分档】第一次为满托, 所以重新分配临时托位号:{trayNoNew} ",
                                                    enMessage: $"【MES】The tray is full and start to re-assign tray no: {trayNoNew}  ");
                                            }
                                            //当前托盘数量大于上一次临时托盘数量,重新分档
                                            else if (maxquantity < curquantity && !curisfull)
                                            {
                                                _processContext.TrayNo = trayNoNew;
                                                maxquantity = curquantity;
                                                LoggerService.LoggerInfo($"【分档】当前托位数量大于上次分配, 所以重新分配临时托位号:{trayNoNew} ",
                                                    enMessage: $"【MES】current tray no is large and re-assign tray no: {trayNoNew}  ");
                                            }
                                            else//上一档未满托, 当前档满托（以当前临时档作为去档位）
                                            {
                                                LoggerService.LoggerInfo($"【分档】当前托位数量小于于上次分配, 保持分配的托位号:{_processContext.TrayNo} ",
                                                    enMessage: $"【MES】Keep tray no: {_processContext.TrayNo}");
                                                continue;
                                            }
                                        }
                                    }
                                    else//多边分档
                                    {
                                        LoggerService.LoggerInfo($"【MES】进入多边分档模式", enMessage: "【MES】Enter bi-side mode");
                                        // MainASide decides which helper runs. Both helpers get a
                                        // Mapster-mapped MesRequest and the raw position strings.
                                        var isAsideMain = _project.MainASide;
                                        LoggerService.LoggerInfo($"【MES】项目主侧为:【{(isAsideMain ? "A侧" : "B侧")}】",
                                            enMessage: $"【MES】Priority side is 【{(isAsideMain ? "A-side" : "B-side")}】");
                                        try
                                        {
                                            _processContext.TrayNo = isAsideMain ? GetMainASideTrayNo(mesRequest.Adapt<MesRequest>(), traylist) : GetMainBSideTrayNo(mesRequest.Adapt<MesRequest>(), traylist);
                                            LoggerService.LoggerInfo($"【MES】成功获取挡位【{_processContext.TrayNo}】",
                                                enMessage: $"【MES】Tray no【{_processContext.TrayNo}】is valid");
                                        }
                                        catch (Exception e)
                                        {
                                            // Any failure in the helper, such as a non-numeric
                                            // position or a tray with no fullPosition entry, ends
                                            // in NoneTrayNo and so in TrayErrorWait. It does not
                                            // start another attempt.
                                            _processContext.TrayNo = ShareConsts.NoneTrayNo;
                                            LoggerService.LoggerInfo($"【MES】挡位分配出错Message:{e.Message}", enMessage: "【MES】Assign tray no error: " + e.Message);
                                            LoggerService.LoggerInfo($"【MES】挡位分配出错Stack:{e.StackTrace}", enMessage: "【MES】Assign tray no StackTrace: " + e.StackTrace);
                                        }
                                    }             
                                }                                                          
                            }

                            // The status is only stored. Routing after the loop depends on TrayNo,
                            // so a non-1 status with an assigned tray still goes on to
                            // GradingProcess.
                            _processContext.MesRequestResult = mesResponse.status == 1;
                            // Description and Power come from each handled response. Description
                            // is replaced again below if no tray was assigned.
                            _processContext.Description = mesResponse.msg;
                            _processContext.Power = mesResponse.data.mod_power;

                            if (!string.IsNullOrEmpty(mesResponse.data.msg))
                            {
                                // Captures the text after "工单:" up to the next '|' or the end of
                                // msg; for example "工单:ABC|x" yields ABC. No match gives an empty
                                // WorkSheetNo, while an empty msg leaves the value from the copied
                                // context.
                                string patternworkSheet = @"工单:(.*?)(?:\||$)";
                                var workSheetMatch = Regex.Match(mesResponse.data.msg, patternworkSheet);
                                _processContext.WorkSheetNo = workSheetMatch.Success ? workSheetMatch.Groups[1].Value : string.Empty;
                            }
                            // Leaves the retry loop once a response is fully handled, whether or
                            // not a tray was assigned.
                            break;
                        }
                        catch (Exception e)
                        {
                            // Logs the attempt number; the loop then moves on at once, without the
                            // 1 s wait.
                            LoggerService.LoggerInfo($"【Mes】Http请求第{i+1}次, MES出错:{e.Message}", enMessage: $"【MES】Http request failed {i + 1} times because {e.Message}");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catches failures outside the attempt loop; the routing below still runs
                    // after it.
                    LoggerService.LoggerInfo($"【Mes】出错:{e.Message}");
                }
                // A response was received. The published object is the same one held in
                // _processContext, and only TrayNo decides between the two outcomes.
                if(mesResponse is not null)
                {
                    //当前流程流转回前处理
                    if(_processContext.TrayNo == ShareConsts.NoneTrayNo)
                    {
                        _processContext.Description = "档位分配失败";
                        LoggerService.LoggerInfo($"【分档】请求MES成功, 但是档位分配失败", enMessage: "【MES】MES request ok, but assign tray no failed");
                        _processContext.SetNextProcess(ProcessEventType.TrayErrorWait);
                        PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(_processContext);
                        return;
                    }


                    LoggerService.LoggerInfo($"【分档】档位信息分配到{_processContext.TrayNo}", enMessage: $"【MES】Assign tray no to {_processContext.TrayNo} successfully");
                    _processContext.SetNextProcess(ProcessEventType.GradingProcess);
                    //驱动继续流转
                    PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(_processContext);
                    return;
                }
              
                // Reached when no attempt produced a response, or when the request had no
                // fullPosition to send.
                LoggerService.LoggerInfo("【分档】请求档位信息失败", enMessage: "【MES】Http request failed");
                _processContext.Description = "MES请求失败";
                _processContext.SetNextProcess(ProcessEventType.TrayErrorWait);
                PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(_processContext);

            }, Prism.Events.ThreadOption.BackgroundThread, true, arg => ProjectInfo.Project?.MesRequestEnabled == true && (arg.CurrentEvent == ProcessEventType.PlateFinished || arg.CurrentEvent == ProcessEventType.ReadBarcodeProcess && !ProjectInfo.Project.ScannerEnabled));
        }

        //获取到MES的主侧, 从主侧的满托得到档位
        private int GetMainASideTrayNo(MesRequest mesRequest, List<string> posList)
        {
            // Chooses a tray from the MES positions with the A side as the main side, and updates
            // the side counters for the side it picks. Each number in posList is sorted into A or
            // B by membership in the GradingTrays or Grading2Trays indexes; numbers on neither
            // side drop out of the lists built below.
            var posListCount = posList.Count;
            // NoneTrayNo is both the result when nothing fits and the "not yet chosen" marker in
            // the max-quantity loops.
            var mixTrayNo = ShareConsts.NoneTrayNo;
            if(mesRequest is null)
            {
                return mixTrayNo;
            }

            // int.Parse throws on any non-numeric position, which the caller turns into
            // NoneTrayNo.
            var MesPosList = posList.Select(x => int.Parse(x)).ToList();//MES档位
            var asideList = _project.GradingTrays.Select(m => m.Index).ToList(); //A侧档位
            var bsideList = _project.Grading2Trays.Select(m => m.Index).ToList(); //B侧档位

            var asideNewList = asideList?.Count > 0 ? string.Join(',', asideList) : "无";
            var bsideNewList = bsideList?.Count > 0 ? string.Join(',', bsideList) : "无";
            LoggerService.LoggerInfo($"【MES】项目A侧挡位:【{asideNewList}】, 项目B侧挡位:【{bsideNewList}】",
                enMessage: $"【MES】SideA tray list 【{asideNewList}】，SideB tray list 【{bsideNewList}】");

            // Intersect also removes duplicate numbers. Ascending order makes the lowest tray win
            // ties in the loops below.
            var newasideNewList = asideList?.Intersect(MesPosList)?.OrderBy(m => m)?.ToList();//给过来的A侧档位处理
            var newbsideNewList = bsideList?.Intersect(MesPosList)?.OrderBy(m => m)?.ToList();//给过来的B侧档位处理

            var newasideNew = newasideNewList?.Count > 0 ? string.Join(',', newasideNewList) : "无";
            var newbsideNew = newbsideNewList?.Count > 0 ? string.Join(',', newbsideNewList) : "无";
            LoggerService.LoggerInfo($"【MES】MES A侧挡位:【{newasideNew}】, MES B侧挡位:【{newbsideNew}】", 
                enMessage: $"【MES】MES valid SideA tray list 【{newasideNew}】，MES valid SideB tray list 【{newbsideNew}】");

            // Fullness is read from the fullPosition entry whose position string equals the tray
            // number, and First throws if a tray has no entry. A null fullPosition leaves all four
            // filtered lists empty.
            var notFullAsideNewList = newasideNewList?.Where(m => mesRequest.fullPosition is not null && !mesRequest.fullPosition.First(n => n.position == m.ToString()).isfull)?.OrderBy(m => m)?.ToList();//A侧未满托
            var notFullBsideNewList = newbsideNewList?.Where(m => mesRequest.fullPosition is not null && !mesRequest.fullPosition.First(n => n.position == m.ToString()).isfull)?.OrderBy(m => m)?.ToList();//B侧未满托

            var newnotfullAsideNew = notFullAsideNewList?.Count > 0 ? string.Join(',', notFullAsideNewList) : "无";
            var newnotfullBsideNew = notFullBsideNewList?.Count > 0 ? string.Join(',', notFullBsideNewList) : "无";
            LoggerService.LoggerInfo($"【MES】未满A侧挡位:【{newnotfullAsideNew}】, 未满B侧挡位:【{newnotfullBsideNew}】",
                enMessage: $"【MES】ASide not full tray list 【{newnotfullAsideNew}】，BSide not full tray list 【{newnotfullBsideNew}】");

            var fullAsideNewList = newasideNewList?.Where(m => mesRequest.fullPosition is not null && mesRequest.fullPosition.First(n => n.position == m.ToString()).isfull)?.OrderBy(m => m)?.ToList();//A侧满托
            var fullBsideNewList = newbsideNewList?.Where(m => mesRequest.fullPosition is not null && mesRequest.fullPosition.First(n => n.position == m.ToString()).isfull)?.OrderBy(m => m)?.ToList();//B侧满托

            var newfullAsideNew = fullAsideNewList?.Count > 0 ? string.Join(',', fullAsideNewList) : "无";
            var newfullBsideNew = fullBsideNewList?.Count > 0 ? string.Join(',', fullBsideNewList) : "无";
            LoggerService.LoggerInfo($"【MES】满托A侧挡位:【{newfullAsideNew}】, 满托B侧挡位:【{newfullBsideNew}】",
                enMessage: $"【MES】ASide full tray list 【{newfullAsideNew}】，BSide full tray list 【{newfullBsideNew}】");

            //产线A侧托盘的分配,产线B侧一样处理过程
            var asideQty = _project.ASideQty;
            var bsideQty = _project.BSideQty;

            // ASideQty and BSideQty set how many consecutive picks each side takes before the turn
            // passes. With ASideQty 2, BSideQty 1 and non-full trays on both sides, counters
            // starting at 0,0 give A (a=1), A (a=2, b reset), B (b=1, a reset), then A again. The
            // pattern repeats A, A, B.
            LoggerService.LoggerInfo($"【MES】A侧配置数量:【{asideQty}】,  已分配数量:【{_aSideQtyTemp}】; B侧配置数量:【{bsideQty}】,  已分配数量:【{_bSideQtyTemp}】",
                enMessage: $"【MES】ASide configured quality:【{asideQty}】, assigned quality:【{_aSideQtyTemp}】; BSide configured quality:【{bsideQty}】, assigned quality:【{_bSideQtyTemp}】");

            //第一种情况：       
            if (posListCount == 1)
            {
                // A single position is returned even if it is full or on neither side. The A
                // counter is charged only when exactly one A-side tray matched; otherwise B is
                // charged.
                mixTrayNo = int.TryParse(posList.First(), out int trayNo) ? trayNo : ShareConsts.NoneTrayNo;
                LoggerService.LoggerInfo($"【MES】只有一个档位:【{mixTrayNo}】",
                    enMessage: $"【MES】only one tray available 【{mixTrayNo}】");
                if (newasideNewList?.Count == 1)
                {
                    _aSideQtyTemp = _aSideQtyTemp + 1; //AB分配数量加1 
                    if (_aSideQtyTemp >= asideQty)
                    {
                        _bSideQtyTemp = 0;//分配数量重置
                    }
                }
                else
                {
                    _bSideQtyTemp = _bSideQtyTemp + 1;
                    if (_bSideQtyTemp >= bsideQty)
                    {
                        _aSideQtyTemp = 0;//分配数量重置
                    }
                }                            
                return mixTrayNo;
            }
            //挡位大于一个,为A侧建立的计算
            else if (posListCount > 1)
            {
                //A侧有未满托的
                if(notFullAsideNewList?.Count > 0)
                {
                    // A is tried first while its counter is below ASideQty, then B while B's
                    // counter allows. If neither allows, A is picked again and its counter grows
                    // past ASideQty until a B pick resets it.
                    LoggerService.LoggerInfo($"【MES】计算A侧", enMessage: $"【MES】Calcaulating ASide");
                    //A侧的分配数量未满,取未满(组件最大)
                    if(_aSideQtyTemp < asideQty)
                    {
                        // Picks the non-full tray holding the most modules. mixTrayNo starts at
                        // the first item, so an all-zero list still yields the lowest tray, and
                        // strict > keeps the lower tray on ties. Example: non-full A trays 2, 4, 6
                        // holding 5, 8, 8 give 4.
                        int trayquantity = 0;
                        foreach (var item in notFullAsideNewList)
                        {
                            if(mixTrayNo == ShareConsts.NoneTrayNo)
                            {
                                mixTrayNo = item;
                            }
                            var quantity = mesRequest.fullPosition.First(m => m.position == item.ToString()).quantity;
                            if(quantity > trayquantity)
                            {
                                mixTrayNo = item;
                                trayquantity = quantity;
                            }
                        }
                        LoggerService.LoggerInfo($"【MES】A侧分配数量未满，分配挡位:【{mixTrayNo}】",
                            enMessage: $"【MES】ASide is not full and get tray no 【{mixTrayNo}】");
                        _aSideQtyTemp = _aSideQtyTemp + 1; //AB分配数量加1 
                        if (_aSideQtyTemp >= asideQty)
                        {
                            _bSideQtyTemp = 0;//分配数量重置
                        }
                    }
                    else
                    {
                        //A侧分配到了,看看B侧够不够
                        if (_bSideQtyTemp < bsideQty && notFullBsideNewList?.Count > 0) //B侧有未分配到的
                        {
                            // Same most-modules choice, made over the non-full B trays.
                            int trayquantity = 0;
                            foreach (var item in notFullBsideNewList)
                            {
                                if (mixTrayNo == ShareConsts.NoneTrayNo)
                                {
                                    mixTrayNo = item;
                                }
                                var quantity = mesRequest.fullPosition.First(m => m.position == item.ToString()).quantity;
                                if (quantity > trayquantity)
                                {
                                    mixTrayNo = item;
                                    trayquantity = quantity;
                                }
                            }
                            LoggerService.LoggerInfo($"【MES】A侧分配数量满了,B侧满足要求的挡位:【{mixTrayNo}】",
                                enMessage: $"【MES】ASide is full and BSide tray no 【{mixTrayNo}】is meet requirement");
                            _bSideQtyTemp = _bSideQtyTemp + 1; //AB分配数量加1 
                            if (_bSideQtyTemp >= bsideQty)
                            {
                                _aSideQtyTemp = 0;//分配数量重置
                            }
                        }
                        else//B侧分配数量也满足,则全是满托的,顺位选择(背A侧(组件数量最大的)分配)
                        {
                            // Neither counter allows a turn, so the fullest non-full A tray is
                            // taken anyway.
                            int trayquantity = 0;
                            foreach (var item in notFullAsideNewList)
                            {
                                if (mixTrayNo == ShareConsts.NoneTrayNo)
                                {
                                    mixTrayNo = item;
                                }
                                var quantity = mesRequest.fullPosition.First(m => m.position == item.ToString()).quantity;
                                if (quantity > trayquantity)
                                {
                                    mixTrayNo = item;
                                    trayquantity = quantity;
                                }
                            }

                            _aSideQtyTemp = _aSideQtyTemp + 1; //AB分配数量加1 
                            if (_aSideQtyTemp >= asideQty)
                            {
                                _bSideQtyTemp = 0;//分配数量重置
                            }

                            LoggerService.LoggerInfo($"【MES】AB侧无符合要求分配数量, 则选择A侧中组件数量最大的挡位:【{mixTrayNo}】",
                                enMessage: $"【MES】Both AB side have no valid tray, so select ASide tray no【{mixTrayNo}】to the result");
                        }
                    }
                }
                else if (notFullBsideNewList?.Count > 0)//A侧满托后,顺位BC侧未满托的
                {
                    // With no non-full A tray, the fullest non-full B tray is taken whatever the
                    // counters say.
                    LoggerService.LoggerInfo($"【MES】A侧无空托，计算B侧", enMessage: $"【MES】ASide is full and calculate BSide");
                    int trayquantity = 0;
                    foreach (var item in notFullBsideNewList)
                    {
                        if (mixTrayNo == ShareConsts.NoneTrayNo)
                        {
                            mixTrayNo = item;
                        }
                        var quantity = mesRequest.fullPosition.First(m => m.position == item.ToString()).quantity;
                        if (quantity > trayquantity)
                        {
                            mixTrayNo = item;
                            trayquantity = quantity;
                        }
                    }
                    _bSideQtyTemp = _bSideQtyTemp + 1; //AB分配数量加1 
                    if (_bSideQtyTemp >= bsideQty)
                    {
                        _aSideQtyTemp = 0;//分配数量重置
                    }
                    LoggerService.LoggerInfo($"【MES】B侧满足要求的挡位:【{mixTrayNo}】",
                        enMessage: $"【MES】BSide valid tray no is 【{mixTrayNo}】");
                }
                else//无符合项目要求的挡位,选择优先level较小的挡位
                {
                    // Every candidate tray is full. The lowest full A tray is taken, else the
                    // lowest full B tray; only positive numbers qualify. If none does, the result
                    // is NoneTrayNo and no counter changes.
                    if (fullAsideNewList is not null && fullAsideNewList.Count > 0 && fullAsideNewList.Min() > 0)
                    {
                        mixTrayNo = fullAsideNewList.Min();
                        _aSideQtyTemp = _aSideQtyTemp + 1; //AB分配数量加1 
                        if (_aSideQtyTemp >= asideQty)
                        {
                            _bSideQtyTemp = 0;//分配数量重置
                        }
                    }
                    else if (fullBsideNewList is not null && fullBsideNewList.Count > 0 && fullBsideNewList.Min() > 0)
                    {
                        mixTrayNo = fullBsideNewList.Min();
                        _bSideQtyTemp = _bSideQtyTemp + 1; //AB分配数量加1 
                        if (_bSideQtyTemp >= bsideQty)
                        {
                            _aSideQtyTemp = 0;//分配数量重置
                        }
                    }
                    else
                    {
                        mixTrayNo = ShareConsts.NoneTrayNo;
                    }
                    LoggerService.LoggerInfo($"【MES】AB侧都满托，且满足要求的挡位:【{mixTrayNo}】",
                        enMessage: $"【MES】Both AB two sides are full, so valid tray no is 【{mixTrayNo}】");
                }
            }
            else
            {
                // An empty position list yields NoneTrayNo and leaves both counters unchanged.
                mixTrayNo = ShareConsts.NoneTrayNo;
                LoggerService.LoggerInfo($"【MES】未分配挡位, 不做处理", enMessage: $"【MES】No valid tray no, so do nothing");
            }

            LoggerService.LoggerInfo($"【MES】最终计算的挡位:【{mixTrayNo}】",
                   enMessage: $"【MES】The final tray no assignned is 【{mixTrayNo}】");
            return mixTrayNo;
        }
        //获取到MES的副侧,从副侧的满托得到档位
        private int GetMainBSideTrayNo(MesRequest mesRequest, List<string> posList)
        {
            // Mirror of GetMainASideTrayNo with B as the main side. Every preference, fallback and
            // counter step has A and B swapped, and it uses the same counter fields, so switching
            // MainASide keeps the running turn counts.
            var posListCount = posList.Count;
            var mixTrayNo = ShareConsts.NoneTrayNo;
            if(mesRequest is null)
            {
                return mixTrayNo;
            }
            
            var MesPosList = posList.Select(x => int.Parse(x)).ToList();//MES档位
            var asideList = _project.GradingTrays.Select(m => m.Index).ToList(); //A侧档位
            var bsideList = _project.Grading2Trays.Select(m => m.Index).ToList(); //B侧档位

            var asideNewList = asideList?.Count > 0 ? string.Join(',', asideList) : "无";
            var bsideNewList = bsideList?.Count > 0 ? string.Join(',', bsideList) : "无";
            LoggerService.LoggerInfo($"【MES】项目A侧挡位:【{asideNewList}】, 项目B侧挡位:【{bsideNewList}】",
                enMessage: $"【MES】ASide tray 【{asideNewList}】, BSide tray 【{bsideNewList}】");

            var newasideNewList = asideList?.Intersect(MesPosList)?.OrderBy(m => m)?.ToList();//给过来的A侧档位处理
            var newbsideNewList = bsideList?.Intersect(MesPosList)?.OrderBy(m => m)?.ToList();//给过来的B侧档位处理

            var newasideNew = newasideNewList?.Count > 0 ? string.Join(',', newasideNewList) : "无";
            var newbsideNew = newbsideNewList?.Count > 0 ? string.Join(',', newbsideNewList) : "无";
            LoggerService.LoggerInfo($"【MES】MES A侧挡位:【{newasideNew}】, MES B侧挡位:【{newbsideNew}】", 
                enMessage: $"【MES】MES valid SideA tray list 【{newasideNew}】，MES valid SideB tray list 【{newbsideNew}】");

            var notFullAsideNewList = newasideNewList?.Where(m => mesRequest.fullPosition is not null && !mesRequest.fullPosition.First(n => n.position == m.ToString()).isfull)?.OrderBy(m => m)?.ToList();//A侧未满托
            var notFullBsideNewList = newbsideNewList?.Where(m => mesRequest.fullPosition is not null && !mesRequest.fullPosition.First(n => n.position == m.ToString()).isfull)?.OrderBy(m => m)?.ToList();//B侧未满托

            var newnotfullAsideNew = notFullAsideNewList?.Count > 0 ? string.Join(',', notFullAsideNewList) : "无";
            var newnotfullBsideNew = notFullBsideNewList?.Count > 0 ? string.Join(',', notFullBsideNewList) : "无";
            LoggerService.LoggerInfo($"【MES】未满A侧挡位:【{newnotfullAsideNew}】, 未满B侧挡位:【{newnotfullBsideNew}】",
                enMessage: $"【MES】ASide not full tray list 【{newnotfullAsideNew}】，BSide not full tray list 【{newnotfullBsideNew}】");

            var fullAsideNewList = newasideNewList?.Where(m => mesRequest.fullPosition is not null && mesRequest.fullPosition.First(n => n.position == m.ToString()).isfull)?.OrderBy(m => m)?.ToList();//A侧满托
            var fullBsideNewList = newbsideNewList?.Where(m => mesRequest.fullPosition is not null && mesRequest.fullPosition.First(n => n.position == m.ToString()).isfull)?.OrderBy(m => m)?.ToList();//B侧满托

            var newfullAsideNew = fullAsideNewList?.Count > 0 ? string.Join(',', fullAsideNewList) : "无";
            var newfullBsideNew = fullBsideNewList?.Count > 0 ? string.Join(',', fullBsideNewList) : "无";
            LoggerService.LoggerInfo($"【MES】满托A侧挡位:【{newfullAsideNew}】, 满托B侧挡位:【{newfullBsideNew}】",
                enMessage: $"【MES】ASide full tray list 【{newfullAsideNew}】，BSide full tray list 【{newfullBsideNew}】");

            //产线A侧托盘的分配,产线B侧一样处理过程
            var asideQty = _project.ASideQty;
            var bsideQty = _project.BSideQty;

            LoggerService.LoggerInfo($"【MES】A侧配置数量:【{asideQty}】,  已分配数量:【{_aSideQtyTemp}】; B侧配置数量:【{bsideQty}】,  已分配数量:【{_bSideQtyTemp}】",
                enMessage: $"【MES】ASide configured quality:【{asideQty}】, assigned quality:【{_aSideQtyTemp}】; BSide configured quality:【{bsideQty}】, assigned quality:【{_bSideQtyTemp}】");

            //第一种情况：       
            if (posListCount == 1)
            {
                mixTrayNo = int.TryParse(posList.First(), out int trayNo) ? trayNo : ShareConsts.NoneTrayNo;
                LoggerService.LoggerInfo($"【MES】只有一个档位:【{mixTrayNo}】",
                    enMessage: $"【MES】only one tray available 【{mixTrayNo}】");
                // The B counter is charged only when exactly one B-side tray matched. A position
                // on the A side, or on neither side, charges A.
                if (newbsideNewList?.Count == 1)
                {
                    _bSideQtyTemp = _bSideQtyTemp + 1; //AB分配数量加1 
                    if (_bSideQtyTemp >= bsideQty)
                    {
                        _aSideQtyTemp = 0;//分配数量重置
                    }
                }
                else
                {
                    _aSideQtyTemp = _aSideQtyTemp + 1;
                    if (_aSideQtyTemp >= asideQty)
                    {
                        _bSideQtyTemp = 0;//分配数量重置
                    }
                }
                return mixTrayNo;
            }
            //挡位大于一个,为B侧建立的计算
            else if (posListCount > 1)
            {
                //B侧有未满托的
                if (notFullBsideNewList?.Count > 0)
                {
                    // B is tried first while its counter is below BSideQty, then A while A's
                    // counter allows. If neither allows, B is picked again.
                    LoggerService.LoggerInfo($"【MES】计算B侧", enMessage: $"【MES】Calcaulating BSide");
                    //B侧的分配数量未满,取未满(组件最大)
                    if (_bSideQtyTemp < bsideQty)
                    {
                        int trayquantity = 0;
                        foreach (var item in notFullBsideNewList)
                        {
                            if (mixTrayNo == ShareConsts.NoneTrayNo)
                            {
                                mixTrayNo = item;
                            }
                            var quantity = mesRequest.fullPosition.First(m => m.position == item.ToString()).quantity;
                            if (quantity > trayquantity)
                            {
                                mixTrayNo = item;
                                trayquantity = quantity;
                            }
                        }
                        LoggerService.LoggerInfo($"【MES】B侧分配数量未满，分配挡位:【{mixTrayNo}】",
                            enMessage: $"【MES】BSide is not full and get tray no 【{mixTrayNo}】");
                        _bSideQtyTemp = _bSideQtyTemp + 1; //AB分配数量加1 
                        if (_bSideQtyTemp >= bsideQty)
                        {
                            _aSideQtyTemp = 0;//分配数量重置
                        }
                    }
                    else
                    {
                        //B侧分配到了,看看A侧够不够
                        if (_aSideQtyTemp < asideQty && notFullAsideNewList?.Count > 0) //A侧有未分配到的
                        {
                            // Same most-modules choice, made over the non-full A trays.
                            int trayquantity = 0;
                            foreach (var item in notFullAsideNewList)
                            {
                                if (mixTrayNo == ShareConsts.NoneTrayNo)
                                {
                                    mixTrayNo = item;
                                }
                                var quantity = mesRequest.fullPosition.First(m => m.position == item.ToString()).quantity;
                                if (quantity > trayquantity)
                                {
                                    mixTrayNo = item;
                                    trayquantity = quantity;
                                }
                            }
                            LoggerService.LoggerInfo($"【MES】B侧分配数量满了,A侧满足要求的挡位:【{mixTrayNo}】",
                                enMessage: $"【MES】BSide is full and BSide tray no 【{mixTrayNo}】is meet requirement");
                            _aSideQtyTemp = _aSideQtyTemp + 1; //AB分配数量加1 
                            if (_aSideQtyTemp >= asideQty)
                            {
                                _bSideQtyTemp = 0;//分配数量重置
                            }
                        }
                        else//A侧分配数量也满足,则全是满托的,顺位选择(获B侧(组件数量最大的)分配)
                        {
                            LoggerService.LoggerInfo($"【MES】计算A侧", enMessage: $"【MES】Bside is full and start to calculate ASide");
                            // Neither counter allows a turn, so the fullest non-full B tray is
                            // taken. B's counter then grows past BSideQty until an A pick resets
                            // it.
                            int trayquantity = 0;
                            foreach (var item in notFullBsideNewList)
                            {
                                if (mixTrayNo == ShareConsts.NoneTrayNo)
                                {
                                    mixTrayNo = item;
                                }
                                var quantity = mesRequest.fullPosition.First(m => m.position == item.ToString()).quantity;
                                if (quantity > trayquantity)
                                {
                                    mixTrayNo = item;
                                    trayquantity = quantity;
                                }
                            }
                            _bSideQtyTemp = _bSideQtyTemp + 1; //AB分配数量加1 
                            if (_bSideQtyTemp >= bsideQty)
                            {
                                _aSideQtyTemp = 0;//分配数量重置
                            }
                            LoggerService.LoggerInfo($"【MES】AB侧无符合要求分配数量, 则选择B侧中组件数量最大的挡位:【{mixTrayNo}】",
                                enMessage: $"【MES】Both AB side have no valid tray, so select BSide tray no【{mixTrayNo}】to the result");
                        }
                    }
                }
                else if (notFullAsideNewList?.Count > 0)//B侧满托后,顺位AC侧未满托的
                {
                    // With no non-full B tray, the fullest non-full A tray is taken whatever the
                    // counters say.
                    LoggerService.LoggerInfo($"【MES】B侧无空托，计算A侧", enMessage: $"【MES】BSide is full and calculate ASide");
                    int trayquantity = 0;
                    foreach (var item in notFullAsideNewList)
                    {
                        if (mixTrayNo == ShareConsts.NoneTrayNo)
                        {
                            mixTrayNo = item;
                        }
                        var quantity = mesRequest.fullPosition.First(m => m.position == item.ToString()).quantity;
                        if (quantity > trayquantity)
                        {
                            mixTrayNo = item;
                            trayquantity = quantity;
                        }
                    }
                    _aSideQtyTemp = _aSideQtyTemp + 1; //AB分配数量加1 
                    if (_aSideQtyTemp >= asideQty)
                    {
                        _bSideQtyTemp = 0;//分配数量重置
                    }
                    LoggerService.LoggerInfo($"【MES】A侧满足要求的挡位:【{mixTrayNo}】",
                        enMessage: $"【MES】ASide valid tray no is 【{mixTrayNo}】");
                }
                else//无符合项目要求的档位,选择优先level较小的档位
                {
                    // Every candidate tray is full. The lowest full B tray is taken first, then
                    // the lowest full A tray, else NoneTrayNo; only positive numbers qualify.
                    if (fullBsideNewList is not null && fullBsideNewList.Count > 0 && fullBsideNewList.Min() > 0)
                    {
                        mixTrayNo = fullBsideNewList.Min();
                        _bSideQtyTemp = _bSideQtyTemp + 1; //AB分配数量加1 
                        if (_bSideQtyTemp >= bsideQty)
                        {
                            _aSideQtyTemp = 0;//分配数量重置
                        }
                    }
                    else if (fullAsideNewList is not null && fullAsideNewList.Count > 0 && fullAsideNewList.Min() > 0)
                    {
                        mixTrayNo = fullAsideNewList.Min();
                        _aSideQtyTemp = _aSideQtyTemp + 1; //AB分配数量加1 
                        if (_aSideQtyTemp >= asideQty)
                        {
                            _bSideQtyTemp = 0;//分配数量重置
                        }
                    }
                    else
                    {
                        mixTrayNo = ShareConsts.NoneTrayNo;
                    }
                    LoggerService.LoggerInfo($"【MES】AB侧都满托，且满足要求的挡位:【{mixTrayNo}】",
                        enMessage: $"【MES】Both AB two sides are full, so valid tray no is 【{mixTrayNo}】");
                }
            }
            else
            {
                // An empty position list yields NoneTrayNo and leaves both counters unchanged.
                mixTrayNo = ShareConsts.NoneTrayNo;
                LoggerService.LoggerInfo($"【MES】未分配挡位, 不做处理", enMessage: $"【MES】No valid tray no, so do nothing");
            }

            LoggerService.LoggerInfo($"【MES】最终分配的档位号:【{mixTrayNo}】",
                enMessage: $"【MES】The final tray no assignned is 【{mixTrayNo}】");

            return mixTrayNo;
        }

    }
}
