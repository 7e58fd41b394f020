using System.Net.Sockets;
using System.Text;
using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Prisms;
using Application.Share.Types;
using Cores.Extensions;
using Cores.Ioc;
using Prism.Events;

namespace Application.Scanner.Services;

/// <summary>
/// 扫码枪：扫码模式（ScannerEnabled）下流水线发布 ReadBarcodeProcess 而不读条码；这里向扫码枪（ScannerIp:ScannerPort）
/// 发送 ScannerCmd，在 ScannerTimeout 毫秒内读回条码（第一行），最多 ScannerTrialCount 次；读到后发布 PlateFinished（扫码完成），
/// 流程由 MES 请求或分档计算继续。
/// </summary>
[ExportedService(AutoIntilize = true)]
public class ScannerManager
{
    public ScannerManager()
    {
        PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Subscribe(ctx =>
        {
            var project = ProjectInfo.Project!;
            var context = ctx.DeepCopy();
            context.Barcode = string.Empty;
            for (int i = 1; i <= Math.Max(project.ScannerTrialCount, 1) && context.Barcode.IsEmpty(); i++)
            {
                try
                {
                    using var client = new TcpClient(project.ScannerIp!, project.ScannerPort) { ReceiveTimeout = project.ScannerTimeout };
                    client.GetStream().Write(Encoding.ASCII.GetBytes(project.ScannerCmd ?? string.Empty));
                    var buffer = new byte[1024];
                    var barcode = Encoding.ASCII.GetString(buffer, 0, client.GetStream().Read(buffer)).Split('\r', '\n')[0].Trim();
                    LoggerService.LoggerInfo($"【扫码枪】[{i}]读取条码为{barcode}", barcode, nameof(ScannerManager), $"【Scanner】[{i}]Barcode read: {barcode}");
                    // A scanner that could not read answers NG / NR / NoRead / ERROR.
                    context.Barcode = barcode.IsNG() && !EapConfig.AllowBarcodeNG ? string.Empty : barcode;
                }
                catch (Exception ex)
                {
                    LoggerService.LoggerInfo($"【扫码枪】[{i}]读取条码失败: {ex.Message}", null, nameof(ScannerManager), $"【Scanner】[{i}]Read barcode failed: {ex.Message}");
                }
            }
            if (context.Barcode.IsEmpty()) return;
            context.SetNextProcess(ProcessEventType.PlateFinished);
            PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(context);
        }, ThreadOption.BackgroundThread, true, arg => arg.CurrentEvent == ProcessEventType.ReadBarcodeProcess && ProjectInfo.Project?.ScannerEnabled == true);
    }
}
