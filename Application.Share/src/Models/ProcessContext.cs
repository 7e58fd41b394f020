using System.Collections.Concurrent;
using Application.Share.Types;

namespace Application.Share.Models
{
    /// <summary>
    /// 一个组件在流程中的数据；每一步由 SetNextProcess 设定 CurrentEvent 后经 ProcessEvent 发布
    /// </summary>
    public class ProcessContext
    {
        public string? Barcode { get; set; }

        public int VirtualId { get; set; }

        public int TrayNo { get; set; }

        public int Layer { get; set; }

        public string? IngredientAngle { get; set; }

        public string? IngredientFlip { get; set; }

        public string? IngredientRotate { get; set; }

        public bool ReleaseModule { get; set; }

        public DateTime StartTime { get; set; }

        public List<VirtualInfo> VirtualInfos { get; set; } = new List<VirtualInfo>();

        public ConcurrentBag<TrayInfo> TrayInfos { get; set; } = new ConcurrentBag<TrayInfo>();

        public bool MesRequestResult { get; set; }

        public string? Description { get; set; }

        /// <summary>
        /// 组件功率（MES 返回）
        /// </summary>
        public string? Power { get; set; }

        public string? WorkSheetNo { get; set; }

        /// <summary>
        /// 当前步骤；有公开的 set，深拷贝（JSON）与 Adapt 后仍保留
        /// </summary>
        public ProcessEventType CurrentEvent { get; set; }

        public void SetNextProcess(ProcessEventType next)
        {
            CurrentEvent = next;
        }
    }
}
