/*
 * Stores the barcode of each released module as a BarcodeRecord with a batch number per tray. When
 * a packing tray fills up, it posts that batch's barcodes to the MES full-tray URL and marks them
 * sent. The constructor reads the project configuration once. It subscribes to the process and
 * grading events only when full-tray requests are enabled and a URL is set. The two handlers share
 * no fields, only the BarcodeRecord table: the first inserts rows whose batch ties them to a tray,
 * and the second selects unsent rows by tray and batch and then sets IsSent to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Application.Mes.Models;
using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Models;
using Application.Share.Prisms;
using Prirelin.Net.Entities.Records;
using Cores.Extensions;
using Cores.Https;
using Cores.Ioc;
using Newtonsoft.Json;

namespace Application.Mes.Services
{

    [ExportedService(AutoIntilize = true)]
    public class MesFullTrayHandlerManager
    {
        private readonly IHttpApiInvoker _httpApiInvoker;
        /// <summary>
        /// 项目配置
        /// </summary>
        private Prirelin.Net.Entities.Projects.ProjectConfig _project;
        /// <summary>
        /// Holds the tray list from the most recent grading event; each event replaces it before
        /// the loop runs.
        /// </summary>
        private List<TrayInfo> _trayInfos = new List<TrayInfo>();

        public MesFullTrayHandlerManager(IHttpApiInvoker httpApiInvoker)
        {

            _httpApiInvoker = httpApiInvoker;
            _project = ProjectInfo.Project;
            // Without the flag or a URL no handler is subscribed, so this instance neither stores
            // barcodes nor reports full trays.
            if (_project == null || !_project.FullTrayRequestFlag || string.IsNullOrWhiteSpace(_project.FullTrayRequestUrl)) return;

            //保存已放行组件的条码
            PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Subscribe(async (ctx) =>
            {
                var context = ctx.DeepCopy();
                try
                {
                    var barcodeData = await PrismProvider.DB.Queryable<BarcodeRecord>().FirstAsync(m => m.Barcode == context.Barcode && m.IsSent == 0);
                    if (barcodeData != null)
                    {
                        // A barcode already stored and not yet sent is logged and not stored
                        // again, so the full-tray batch reports it once.
                        LoggerService.LoggerInfo($"【包装条码】条码重复条码[{context.Barcode}]数据已经保存过[{barcodeData.ToJson()}]", context.Barcode, ".ctor", $"find same barcode [{context.Barcode}] info: [{barcodeData.ToJson()}]");
                        return;
                    }
                    string batchNo = string.Empty;
                    // A first-layer barcode starts a new batch named by the current time to the
                    // millisecond, and higher layers take the batch of the tray's newest unsent
                    // layer-1 row. Example: layer 1 on tray 3 creates batch B, then a layer-2
                    // barcode on tray 3 finds that row and also gets B.
                    if (context.Layer == 1) batchNo = (DateTime.Now).ToString("yyyyMMddHHmmssfff");
                    else
                    {
                        var record = PrismProvider.DB.Queryable<BarcodeRecord>().Where(m => m.TrayNo == context.TrayNo && m.Layer == 1 && m.IsSent == 0).OrderByDescending(m => m.Id).First();


                        // With no unsent layer-1 row on the tray, the newest unsent row that has a
                        // batch number gives its batch; if there is none either, a new time-based
                        // batch is started.
                        if (record == null)
                        {
                            //查找该托位已有批次号的数据
                            var records = PrismProvider.DB.Queryable<BarcodeRecord>().Where(m => m.TrayNo == context.TrayNo && !string.IsNullOrWhiteSpace(m.BatchNo) && m.IsSent == 0).ToList();
                            batchNo = records?.Count > 0 ? records.OrderByDescending(n => n.Id).First()?.BatchNo : (DateTime.Now).ToString("yyyyMMddHHmmssfff");
                        }
                        else batchNo = record.BatchNo;
                    }
                    // IsSent is not assigned here; the full-tray handler only picks rows whose
                    // IsSent is 0.
                    BarcodeRecord recordModel = new();
                    recordModel.Barcode = context.Barcode;
                    recordModel.TrayNo = context.TrayNo;
                    recordModel.Layer = context.Layer;
                    recordModel.VirtualId = context.VirtualId;
                    recordModel.BatchNo = batchNo;
                    var inserted = PrismProvider.DB.Insertable(recordModel).ExecuteCommand();
                    LoggerService.LoggerInfo($"【包装条码】批次号[{batchNo}],托位号:[{context.TrayNo}],层号:[{context.Layer}],条码:[{context.Barcode}],添加结果:{(inserted > 0 ? "成功" : "失败")}", context.Barcode, ".ctor", $"【Record barcode】BatchNo:[{batchNo}], trayNo:[{context.TrayNo}], layer:[{context.Layer}],barcode:[{context.Barcode}], insert data result:{(inserted > 0 ? "OK" : "NG")}");
                }
                catch (Exception ex)
                {
                    // The error is logged and not rethrown, so nothing escapes the async handler
                    // and later events are still processed.
                    LoggerService.LoggerInfo("【包装条码】保存条码数据出错:" + ex.Message, context.Barcode, ".ctor", "Save barcode data err:" + ex.Message);
                }
            }, (arg) => arg.CurrentEvent == Application.Share.Types.ProcessEventType.UploadCompleteProcess && arg.ReleaseModule);

            //满盘数据上报
            PrismProvider.EventAggregator.GetEvent<GradingEvent>().Subscribe(async (trays) =>
           {
               _trayInfos = trays.DeepCopy();
               if (_trayInfos == null || _trayInfos.Count == 0) return;
               foreach (var item in _trayInfos)
               {
                   string batchNoTemp = string.Empty;
                   // Only full trays go on: MaxCount 0 means no capacity is known and is skipped;
                   // MaxCount 4 with ActCount 3 is skipped, 4 with 4 continues.
                   if (item.MaxCount == 0 || item.MaxCount != item.ActCount) continue;
                   // Tray numbers up to MaxTrays are looked up in GradingTrays and higher ones in
                   // Grading2Trays. A tray with no entry of that Index is not a packing tray.
                   if (item.TrayNo <= _project.MaxTrays && _project.GradingTrays.FirstOrDefault(m => m.Index == item.TrayNo)?.IsPacking != true) continue;
                   if (item.TrayNo > _project.MaxTrays && _project.Grading2Trays.FirstOrDefault(m => m.Index == item.TrayNo)?.IsPacking != true) continue;

                   try
                   {

                       // The batch comes from the newest unsent row whose layer equals MaxCount.
                       // With MaxCount 4 a layer-4 row is needed, and without one the full tray is
                       // skipped.
                       var barcodeData = PrismProvider.DB.Queryable<BarcodeRecord>().Where(m => m.TrayNo == item.TrayNo && m.IsSent == 0 && item.MaxCount == m.Layer).OrderByDescending(m => m.Id).First();
                       if (barcodeData == null) continue;
                       batchNoTemp = barcodeData.BatchNo;
                       LoggerService.LoggerInfo("获取满托数据批次[" + batchNoTemp + "]", batchNoTemp, ".ctor", "Find full tray saved batchNo data [" + batchNoTemp + "]");
                       //4.2等托满后托盘编码也要读取进行发送MES数据流：
                       var barcodes = PrismProvider.DB.Queryable<BarcodeRecord>().Where(m => m.TrayNo == item.TrayNo && m.IsSent == 0 && m.BatchNo == batchNoTemp).ToList();
                       if (barcodes == null || barcodes.Count == 0)
                       {
                           LoggerService.LoggerInfo("获取满托所有数据批次[" + batchNoTemp + "]失败", batchNoTemp, ".ctor", "Failed to find full tray all saved batchNo data [" + batchNoTemp + "]");
                           continue;
                       }

                       // The request carries the workstation id and each unsent barcode of that
                       // tray and batch, in the order the query returned them.
                       MesFullTrayRequest request = new()
                       {
                           WksId = _project.WksId,
                           SerialNbr = barcodes.Select(m => m.Barcode).ToList() ?? new List<string>()
                       };
                       var json = request.ToJson();
                       LoggerService.LoggerInfo($"请求满托数量为{barcodes.Count}的MES数据为[{json}]", batchNoTemp, ".ctor", $"request Mes data is [{json}]");
                       // When the call returns nothing usable the rows stay unsent, so the same
                       // batch is tried again the next time a grading event reports this tray
                       // full.
                       var response = await _httpApiInvoker.InvokePostApi(_project.FullTrayRequestUrl, request);
                       var mesResponse = JsonConvert.DeserializeObject<MesFullTrayResponse>(response);

                       if (string.IsNullOrWhiteSpace(response) || mesResponse == null)
                       {
                           LoggerService.LoggerInfo("MES反馈数据为空", batchNoTemp, ".ctor", "Mes response data is empty");
                           continue;
                       }
                       LoggerService.LoggerInfo("MES反馈数据为[" + response + "]", batchNoTemp, ".ctor", "Mes response data is [" + response + "]");

                       foreach (var barcode in barcodes)
                       {
                           barcode.IsSent = 1;
                           // A response without Data still marks the rows sent, with a fixed
                           // placeholder as their pallet number.
                           barcode.PalletNbr = mesResponse.Data?.Pallet_nbr ?? "No pallet_nbr";
                       }

                       //保存这些信息
                       var updated = PrismProvider.DB.Updateable(barcodes).ExecuteCommand();
                       LoggerService.LoggerInfo("更新托号数据为已发送,结果为:" + (updated > 0 ? "成功" : "失败"), batchNoTemp, ".ctor", "Change tray data to 'sent' result: " + (updated > 0 ? "OK" : "NG"));
                   }
                   catch (Exception ex)
                   {
                       // A failure for one tray is logged and the loop moves on to the next tray.
                       LoggerService.LoggerInfo("反馈MES数据流程出错:" + ex.Message, batchNoTemp, ".ctor", "Request Mes err:" + ex.Message);
                   }
               }
           }, true);
        }
    }
}
