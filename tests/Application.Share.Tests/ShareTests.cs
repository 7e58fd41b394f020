using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Prisms;
using Cores.Enums;
using Cores.Ioc;
using Xunit;

namespace Application.Share.Tests;

public class ShareTests
{
    [Fact]
    public void LoggerInfo_ReachesTheLogEventSubscribers_InTheLanguageOfTheScreen()
    {
        Station.Start();
        var heard = new List<LogModel>();
        PrismProvider.EventAggregator.GetEvent<LogEvent>().Subscribe(heard.Add, true);

        LoggerService.LoggerInfo("【配方】处理完毕", "BC-0001", "Calculate", "【Ingre】Process done");
        PrismProvider.LanguageManager.Set(LanguageType.EN);
        LoggerService.LoggerInfo("【MES】请求成功", "BC-0002", enMessage: "【MES】Request OK");
        LoggerService.LoggerInfo("【相机1】初始化失败");
        PrismProvider.LanguageManager.Set(LanguageType.CN);

        Assert.Equal(3, heard.Count);
        Assert.Equal(("【配方】处理完毕", "Info", "BC-0001", "Calculate"), (heard[0].Message, heard[0].Level, heard[0].Logger, heard[0].Callsite));
        Assert.NotNull(heard[0].LoggedTime);
        Assert.Equal(("【MES】Request OK", "BC-0002"), (heard[1].Message, heard[1].Logger));
        Assert.Equal("【相机1】初始化失败", heard[2].Message);
    }

    [Fact]
    public void QueueGradingInfo_KeepsEachTraysQueue_FromInitToClearLine()
    {
        Assert.Null(QueueGradingInfo.GetTrayInfo(1));
        QueueGradingInfo.InitInfos(new Dictionary<int, int> { [2] = 0, [1] = 5 });

        Assert.True(QueueGradingInfo.InitDone);
        Assert.Equal(new[] { 1, 2 }, QueueGradingInfo.GetTrayInfos().Select(m => m.TrayNo));
        Assert.Equal((0, false), (QueueGradingInfo.GetTrayInfo(1)!.Layer, QueueGradingInfo.GetTrayInfo(1)!.IsFull));
        Assert.True(QueueGradingInfo.GetTrayInfo(2)!.IsFull);
        Assert.Null(QueueGradingInfo.GetTrayInfo(3));

        QueueGradingInfo.ClearLineTrayInfo(1, 5, 5);
        QueueGradingInfo.ClearLineTrayInfo(2, 3, 10);
        QueueGradingInfo.GetTrayInfo(1)!.Layer = 99;

        var infos = QueueGradingInfo.GetTrayInfos();
        Assert.Equal((5, true), (infos[0].Layer, infos[0].IsFull));
        Assert.Equal((3, false), (infos[1].Layer, infos[1].IsFull));
    }
}
