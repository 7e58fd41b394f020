/*
 * Builds a request carrying an inner-box barcode, a line and a list of tray positions, each with a
 * count and a full flag. One constructor derives positions from tray records, optionally adding
 * matching virtual entries; the other copies positions from queue records.
 */
using Apewer;
using Application.Share.Models;
using Application.Share.Services;
using Prism.Events;
using Prism.Mvvm;
using SqlSugar;
using System.Collections.Generic;
using System.Linq;

namespace Application.Mes.Models
{
    public class MesRequest
    {
        public MesRequest() { }

        public MesRequest(string barcode,string line, List<TrayInfo> divTraysInfos,List<VirtualInfo> virs)
        {
            serialNbr = barcode;
            useLine = line;
            // With no trays, fullPosition stays as its initialised empty list.
            if (divTraysInfos == null|| divTraysInfos.Count==0) return;
            foreach (TrayInfo divTraysInfo in divTraysInfos)
            {
                // Full means actual count reached capacity, e.g. MaxCount 10 and ActCount 10 gives
                // true.
                var position = new MesPosition()
                {
                    position = $"{divTraysInfo.TrayNo}",
                    quantity = divTraysInfo.ActCount,
                    isfull = divTraysInfo.MaxCount <= divTraysInfo.ActCount
                };
                if(virs!=null && virs.Count > 0)
                {
                    // Virtual entries are matched to this tray by tray number.
                    var trayVirtuals =virs.Where(m => m.TrayNo == divTraysInfo.TrayNo).ToList();
                    if (trayVirtuals != null)
                    {
                        // Each matching virtual entry adds one, e.g. ActCount 8 plus 2 gives 10.
                        position.quantity += trayVirtuals.Count;
                        // Recomputed after the virtual count is added, so 10 against MaxCount 10
                        // now gives true.
                        position.isfull = divTraysInfo.MaxCount <= position.quantity;
                    }
                }
                fullPosition.Add(position);
            }
        }

        public MesRequest(string barcode,string line,List<QueueInfo>queueInfos)
        {
            serialNbr = barcode;
            useLine = line;
            if (queueInfos == null || queueInfos.Count == 0) return;
            foreach (QueueInfo info in queueInfos)
            {
                // Quantity comes from the queue's layer, and the full flag is copied from the
                // queue rather than checked against a capacity.
                var position = new MesPosition()
                {
                    position = $"{info.TrayNo}",
                    quantity = info.Layer,
                    isfull = info.IsFull
                };
                fullPosition.Add(position);
            }
        }

        /// <summary>
        /// 内盒条码
        /// </summary>
        public string serialNbr { get; set; }
        /// <summary>
        /// 线别
        /// </summary>
        public string useLine { get; set; }
        /// <summary>
        ///  料盘数量达到最大容量，则该料盘为已满载( true 满盘，false 未满) 
        /// </summary>
        public List<MesPosition> fullPosition { get; set; } = new List<MesPosition>();


    }
}
