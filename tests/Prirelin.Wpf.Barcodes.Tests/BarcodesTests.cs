using Application.FlowLine.Interfaces;
using Application.FlowLine.Interfaces.Dtos;
using Application.Share.Events;
using Cores.Enums;
using Cores.Https;
using Cores.Ioc;
using Cores.Liscenses;
using Mapster;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using prirelin.net.vi.interfaces;
using Prirelin.Wpf.Barcodes.Domains;
using Prirelin.Wpf.Barcodes.Interfaces;
using Prirelin.Wpf.Barcodes.Models;
using Prirelin.Wpf.Barcodes.Sockets;
using Prirelin.Wpf.Barcodes.ViewModels;
using Prism.Events;
using Prism.Services.Dialogs;
using WellaVia.Cores;
using WellaVia.Tests;
using WellaVia.Utilities.ComTypes;
using Xunit;
using HttpPeer = MesKeeper.Tests.HttpPeer;

namespace Prirelin.Wpf.Barcodes.Tests;

/// <summary>
/// The station's jobs through its view models and services. Methods that name a WPF type (message boxes, the
/// dispatcher, windows, the state machine step with its alarm) do not run here: each test runs the code around them.
/// </summary>
public class BarcodesTests
{
    private static ProjectConfigModel Project(int plcPort, string mesUrl, params int[] scanners) => new()
    {
        Wks = "W1", PlcIp = "127.0.0.1", PlcPort = plcPort, PlcProtoType = "ModbusTcp", EndienType = nameof(EndianType.ABCD),
        SlaveAddress = 1, InpositionAddress = "3", InpositionVal = "1", ReleaseAddress = "40", ReleaseVal = "2", MesUrl = mesUrl,
        Scanner1Ip = "127.0.0.1", Scanner1Port = scanners[0], Scanner1TriggerCommand = "T1", Barcode1Length = 6,
        Scanner2Enabled = true, Scanner2Ip = "127.0.0.1", Scanner2Port = scanners[1], Scanner2TriggerCommand = "T2", Barcode2Length = 6,
        Scanner3Enabled = true, Scanner3Ip = "127.0.0.1", Scanner3Port = scanners[2], Scanner3TriggerCommand = "T3", Barcode3Length = 6,
        Scanner4Enabled = true, SecurityScannerIp = "127.0.0.1", SecurityScannerPort = scanners[3], SecurityScannerTriggerCommand = "T4", Barcode4Length = 6,
    };

    [Fact]
    public void Start_unregistered_offers_only_the_About_tab_and_tabs_close()
    {
        using var station = new Station();
        Assert.False(station.Get<ILicenseService>().ValidateRegisterInfo().IsValidProject);

        // The About tab's view model, as its view's auto-wiring builds it.
        var help = station.Get<HelpViewModel>();
        Assert.Equal(LicenceHelper.GetComputerInfoStr(), help.RegisterCode);
        Assert.Equal("未注册", help.RegisterDate);

        // MainViewModel's constructor names a Window; its menus are built here up to opening the first tab (a WPF view).
        var ea = station.Get<IEventAggregator>();
        var main = Station.Bare<MainViewModel>(("_ea", ea));
        Station.StoppedAtWpf(Station.Call(main, "InitMenus"));
        Assert.Equal(new[] { "系统功能", "配置功能", "帮助" }, main.MenuItems.Select(m => m.Header));
        Assert.Equal("HelpView", Assert.Single(main.MenuItems.SelectMany(m => m.Children)).TargetView);

        // Closing: a closable tab is announced and removed, the station tab stays.
        var closed = new List<string>();
        ea.GetEvent<CloseTabItemEvent>().Subscribe(closed.Add);
        main.Pages = new() { new PageItemModel { Header = "条码匹配" }, new PageItemModel { Header = "历史日志", IsClosable = true } };
        foreach (var page in main.Pages.ToList())
            Assert.Null(Station.Call(main, "ClosePage", page));
        Assert.Equal("条码匹配", Assert.Single(main.Pages).Header);
        Assert.Equal(new[] { "历史日志" }, closed);
    }

    [Fact]
    public async Task Station_cycle_scans_checks_with_MES_marks_the_line_releases_calls_the_webhook_and_records()
    {
        using var station = new Station();
        using var plc = new ModbusPeer();
        using var mes = new HttpPeer();
        var posted = new List<string>();
        mes.Handler = (path, body) =>
        {
            posted.Add(path + " " + body);
            return path.StartsWith("/api/mes") ? "{\"status\":1,\"msg\":\"ok\"}" : "{\"data\":{\"position\":\"3\"}}";
        };
        using ScannerPeer s1 = new("T1", "AB-123\r\n"), s2 = new("T2", "AB-123"), s3 = new("T3", "AB-123"), s4 = new("T4", "SEC042");
        var scanners = new[] { s1, s2, s3, s4 };

        // The project as the configuration screen saves it, loaded as the station page loads it.
        var configs = station.Get<IProjectConfigService>();
        await configs.InsertAsync(Project(plc.Port, mes.Url + "api/mes/serialCodeCheck", scanners.Select(s => s.Port).ToArray()).Adapt<ProjectConfig>());
        var project = (await configs.GetAsync(m => m.Id > 0)).Adapt<ProjectConfigModel>();

        // The PLC: BarcodeViewModel's connection (its last step, the on-screen log line, is WPF), then in-position and release.
        var barcodes = Station.Bare<BarcodeViewModel>(("_projectInfo", project));
        Station.StoppedAtWpf(Station.Call(barcodes, "ConnectPlcService"));
        using var plcService = (ICommService)Station.Field(barcodes, "_commService")!;
        Assert.True(plcService.IsConnected);
        plc.InputRegisters[3] = 1;
        Assert.Equal((short)1, plcService.Read(project.InpositionAddress, DataType.InputRegister).Content);

        // The four scanners, each client from the container and triggered with its own command.
        var scanned = new List<string>();
        var commands = new[] { project.Scanner1TriggerCommand, project.Scanner2TriggerCommand, project.Scanner3TriggerCommand, project.SecurityScannerTriggerCommand };
        for (int i = 0; i < 4; i++)
        {
            var client = station.Get<ITcpRawClientService>();
            Assert.True(await client.ConnectAsync("127.0.0.1", scanners[i].Port));
            Assert.True(client.GetConnectionState());
            Assert.True(await client.SendMsgAsync(commands[i]));
            scanned.Add((await client.ReceiveMsgAsync(-1, 1024)).Trim());
            client.DisConnect();
        }
        var record = new ProjectResultModel
        {
            Barcode1 = scanned[0], Barcode2 = scanned[1], Barcode3 = scanned[2], SecurityBarcode = scanned[3],
            Barcode1Length = 6, Barcode1ActLength = 6, Barcode2Length = 6, Barcode2ActLength = 6,
            Barcode3Length = 6, Barcode3ActLength = 6, SecurityBarcodeLength = 6, SecurityBarcodeActLength = 6,
        };
        Assert.Equal("合格", record.ValidationResultWithoutMesString(project));

        // MES: the request as the station builds it, the answer read into its response type.
        var request = new MesFeedbackReq { wks_id = project.Wks, SecurityCode = record.SecurityBarcode, result = "OK" };
        request.serialNbrs.AddRange(scanned.Take(3).Select(s => new SerialNbrs { serialNbr = s }));
        var answer = JsonConvert.DeserializeObject<MesFeedbackRsp>(await station.Get<IHttpApiInvoker>().InvokePostApi(project.MesUrl, request))!;
        Assert.Equal(1, answer.status);
        var sent = JObject.Parse(posted.Single().Split(' ', 2)[1]);
        Assert.Equal("W1", (string)sent["wks_id"]!);
        Assert.Equal(new[] { "AB-123", "AB-123", "AB-123" }, sent["serialNbrs"]!.Select(s => (string)s["serialNbr"]!));
        record.MesResult = "OK";

        // The line state the grading program reads: marked in position, then reset by it; one row throughout.
        var line = station.Get<ILineStateService>();
        Assert.True(await line.UpdateLineStateAsync(new LineStateDto(true, record.Barcode1)));
        Assert.True((await line.GetLineStateAsync()).ModuleInPosition);
        Assert.True(await line.UpdateLineStateAsync(new LineStateDto(false, string.Empty)));
        Assert.False((await line.GetLineStateAsync()).ModuleInPosition);
        Assert.Equal(1, await line.GetCountAsync());

        Assert.True(plcService.Write(project.ReleaseAddress, (ushort)int.Parse(project.ReleaseVal)).IsSuccess);
        Assert.Equal(2, plc.Holding[40]);

        // The webhooks of Config.json (shipped empty), called with the barcode.
        Assert.Empty(Config.OnFinished.Webhooks);
        Config.OnFinished.Webhooks = new[] { mes.Url + "EapSorting/WritePositionOnly?barcode={barcode}" };
        try
        {
            var reply = Apewer.NetworkUtility.HttpGet(Config.OnFinished.Webhooks[0].Replace("{barcode}", record.Barcode1)).ResponseData.Text();
            Assert.Equal("3", (string)Apewer.Json.From(reply).GetProperty("data")["position"]);
            Assert.EndsWith("WritePositionOnly?barcode=AB-123 ", posted.Last());
        }
        finally
        {
            Config.OnFinished.Webhooks = Array.Empty<string>();
        }

        // The record and the counters: every insert gets its own id, newest first; the count row is found again by Id > 0.
        Assert.Equal("合格", record.ValidationResultString(project));
        var results = station.Get<IProjectResultService>();
        var first = await results.InsertAsync(record.Adapt<ProjectResult>());
        var second = await results.InsertAsync(new ProjectResultModel { Barcode1 = "CD-456" }.Adapt<ProjectResult>());
        Assert.True(first.Id > 0 && second.Id > first.Id);
        var page = await results.GetPagedInfoListAsync(1, 30);
        Assert.Equal(new[] { "CD-456", "AB-123" }, page.Data.Select(r => r.Barcode1));

        var counts = station.Get<IProductionCountService>();
        Assert.Null(await counts.FindAsync(m => m.Id > 0));
        var count = (await counts.InsertAsync(new ProductionCountModel().Adapt<ProductionCount>())).Adapt<ProductionCountModel>();
        count.ModuleOKCount = count.ModuleCount = 1;
        Assert.True(await counts.UpdateAsync(count.Adapt<ProductionCount>()));
        Assert.Equal(1, (await counts.FindAsync(m => m.Id > 0)).ModuleOKCount);
    }

    [Fact]
    public async Task Scanner_client_ends_a_silent_wait_at_its_timeout_and_keeps_what_an_open_link_sent()
    {
        using var station = new Station();
        using var silent = new SilentPeer();
        using var scanner = new ScannerPeer("T1", "AB-123");
        var client = (TcpRawClientService)station.Get<ITcpRawClientService>();

        // A device that takes the command and never answers: each wait ends at its timeout argument.
        Assert.True(await client.ConnectAsync("127.0.0.1", silent.Port));
        foreach (var wait in new Func<Task>[] { () => client.ReceiveMsgAsync(300), () => client.SendAndReceiveMsgAsync("T1", 1024, 300) })
        {
            var task = wait();
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => task);
        }
        client.DisConnect();

        // A scanner that keeps its link open: the stream read returns what it sent once the timeout passes.
        Assert.True(await client.ConnectAsync("127.0.0.1", scanner.Port));
        Assert.True(await client.SendMsgAsync("T1"));
        Assert.Equal("AB-123", System.Text.Encoding.UTF8.GetString(client.ReceiveStreamAsync(300)!.ToArray()));
        client.DisConnect();
    }

    [Fact]
    public void Ng_parts_fail_the_check_and_a_repeated_module_is_not_counted_again()
    {
        var project = Project(0, "", 0, 0, 0, 0);
        ProjectResultModel Part(string b2, int act1 = 6) => new()
        {
            Barcode1 = "AB-123", Barcode2 = b2, Barcode3 = "AB-123", SecurityBarcode = "SEC042", MesResult = "OK",
            Barcode1Length = 6, Barcode1ActLength = act1, SecurityBarcodeLength = 6, SecurityBarcodeActLength = 6,
        };

        Assert.Equal("合格", Part("AB-123").ValidationResultString(project));
        Assert.Equal("失败", Part("AB-123", act1: 5).ValidationResultString(project));
        Assert.Equal("失败", Part("").ValidationResultString(project));
        var mesNg = Part("AB-123");
        mesNg.MesResult = "NG";
        Assert.Equal("失败", mesNg.ValidationResultString(project));
        // A disabled scanner's barcode is not required.
        project.Scanner2Enabled = false;
        Assert.Equal("合格", Part("").ValidationResultString(project));

        // The counters skip a module that comes round again; a different one counts.
        ProjectResultModel.IsLastModule(Part("X"), project);
        Assert.True(ProjectResultModel.IsLastModule(Part("X"), project));
        Assert.False(ProjectResultModel.IsLastModule(new ProjectResultModel { Barcode1 = "ZZ-999" }, project));

        // The alarm sound the NG dialog loops ships beside the program.
        Assert.True(new FileInfo(Path.Combine(AppContext.BaseDirectory, "Assets", "chord.wav")).Length > 44);
    }

    [Fact]
    public async Task Project_configuration_loads_saves_exports_imports_and_tests_the_PLC_connection()
    {
        using var station = new Station();
        var configs = station.Get<IProjectConfigService>();

        // An empty database: the screen shows the defaults, with the protocol and byte-order choices.
        var screen = station.Get<ProjectConfigViewModel>();
        Assert.Equal(0, screen.ProConfig.Id);
        Assert.False(screen.ProConfig.InpositionAddressIsBool);
        Assert.Equal(new[] { "ModbusTcp", "汇川ModbusTcp", "西门子S7", "Tcp" }, ProjectConfigViewModel.PlcProtoTypeNames);
        Assert.Contains(nameof(EndianType.CDAB), ProjectConfigViewModel.EndianTypes);

        // Saving as ConfirmCommand does: Id 0 inserts, then the saved row is what the screen loads and updates.
        screen.ProConfig.PlcIp = "127.0.0.1";
        screen.ProConfig.Scanner2Enabled = true;
        await configs.InsertAsync(screen.ProConfig.Adapt<ProjectConfig>());
        var edit = station.Get<ProjectConfigViewModel>().ProConfig;
        Assert.True(edit.Id > 0 && edit.Scanner2Enabled);
        edit.Wks = "W2";
        Assert.True(await configs.UpdateAsync(edit.Adapt<ProjectConfig>()));
        Assert.Equal("W2", station.Get<ProjectConfigViewModel>().ProConfig.Wks);

        // Export and import as the file commands do (.huli JSON); an import is a new row once saved.
        var file = Path.Combine(station.Home, "line.huli");
        Cores.Helpers.JsonHelper.Save(edit.Adapt<ProjectConfig>(), file);
        var imported = Cores.Helpers.JsonHelper.Load<ProjectConfig>(file)!;
        imported.Id = 0;
        var copy = await configs.InsertAsync(imported.Adapt<ProjectConfigModel>().Adapt<ProjectConfig>());
        Assert.NotEqual(edit.Id, copy.Id);
        Assert.Equal("W2", copy.Wks);

        // The PLC connection test: refused while an address is empty; the first call with all three opens it, a later one keeps it.
        using var plc = new ModbusPeer();
        edit.PlcPort = plc.Port;
        edit.InpositionAddress = "3";
        edit.ReleaseAddress = "";
        Assert.Null(edit.ConnectPlc());
        edit.ReleaseAddress = "40";
        var connected = edit.ConnectPlc()!;
        Assert.True(connected.IsConnected);
        Assert.Same(connected, edit.ConnectPlc());
        connected.Close();

        // The station's own connection refuses a project with no PLC address before it tries.
        edit.PlcIp = "";
        var barcodes = Station.Bare<BarcodeViewModel>(("_projectInfo", edit));
        Assert.Equal("PLC的IP未配置", Station.Call(barcodes, "ConnectPlcService")!.Message);
    }

    [Fact]
    public async Task Log_history_pages_newest_first_twenty_to_a_page()
    {
        using var station = new Station();
        var logs = station.Get<ILogService>();
        for (int i = 1; i <= 45; i++)
            await logs.InsertAsync(new Log { Message = "m" + i, Level = "Information", LoggedTime = DateTime.Now });

        // LogHistoryViewModel.RefreshLog's query (its constructor fills the grid through the dispatcher).
        var first = await logs.GetPagedInfoListAsync(1, 20, "Id", true);
        Assert.Equal(45, first.Total);
        Assert.Equal(3, (long)Math.Ceiling(first.Total * 1.0 / first.PageSize));
        Assert.Equal("m45", first.Data[0].Message);
        Assert.Equal(new[] { "m5", "m4", "m3", "m2", "m1" }, (await logs.GetPagedInfoListAsync(3, 20, "Id", true)).Data.Select(l => l.Message));
    }

    [Fact]
    public async Task Station_repository_writes_arrays_and_queries_as_well_as_lists()
    {
        using var station = new Station();
        var repository = new Prirelin.Wpf.Barcodes.Repositories.SqlSugarRepository<Log>(station.Get<SqlSugar.ISqlSugarClient>());
        Assert.Equal(2, await repository.InsertManyAsync(new[] { new Log { Id = 1, Message = "a" }, new Log { Id = 2, Message = "b" } }));
        Assert.Equal(2, await repository.UpdateManyAsync(new long[] { 1, 2 }.Select(id => new Log { Id = id, Message = "u" + id })));
        Assert.Equal(2, await repository.InsertOrUpdateManyAsync(new[] { new Log { Id = 2, Message = "v2" }, new Log { Id = 3, Message = "v3" } }));
        Assert.Equal(new[] { "u1", "v2", "v3" }, (await station.Get<ILogService>().GetListAsync()).OrderBy(l => l.Id).Select(l => l.Message));
    }

    [Fact]
    public void Language_switch_opens_the_dialog_in_the_current_language_and_relabels_the_run_time()
    {
        using var station = new Station();
        var shown = new List<(string Name, string Title)>();
        station.Container.RegisterInstance<IDialogService>(new RecordingDialogs(shown));
        station.Get<PrismProvider>();

        PrismProvider.LanguageManager.Set(LanguageType.EN);
        Station.Bare<MainViewModel>().SetLangCommand.Execute(null);
        Assert.Equal(("LangView", "Set language"), shown.Single());
        Assert.Equal("d h min s", string.Join(" ", new[] { "天", "时", "分", "秒" }.Select(k => PrismProvider.LanguageManager[k])));

        // The dialog's OK closes it; the choice itself is applied when a radio button is checked.
        var dialog = new LangViewModel();
        IDialogResult? result = null;
        dialog.RequestClose += r => result = r;
        dialog.SetLangCommand.Execute(null);
        Assert.Equal(ButtonResult.OK, result!.Result);
        PrismProvider.LanguageManager.Set(LanguageType.CN);
        Assert.Equal("设置语言类型", PrismProvider.LanguageManager["设置语言类型"]);
    }

    [Fact]
    public void Licence_dialog_refuses_a_wrong_key_and_the_About_tab_stays_unregistered()
    {
        using var station = new Station();
        var licence = station.Get<ILicenseService>();
        Assert.ThrowsAny<Exception>(() => licence.RegisterKeyInfo("WRONG-KEY"));
        Assert.False(File.Exists(Path.Combine(AppContext.BaseDirectory, "licence.key")));
        Assert.Equal("未注册", station.Get<HelpViewModel>().RegisterDate);
    }

    [Fact]
    public async Task Hourly_cleanups_remove_old_logs_records_and_DataLogs_files()
    {
        using var station = new Station();
        var logs = station.Get<ILogService>();
        var results = station.Get<IProjectResultService>();
        async Task<T> Aged<T>(T row, int days) where T : Prirelin.Net.Repositories.EntityBaseExt
        {
            row.CreateTime = DateTime.Now.AddDays(-days);
            Assert.True(await station.Container.Resolve<Prirelin.Net.Repositories.IRepository<T>>().UpdateAsync(row));
            return row;
        }
        foreach (var days in new[] { 9, 9, 9, 1 })
            await Aged(await logs.InsertAsync(new Log { Message = "d" + days }), days);
        await Aged(await results.InsertAsync(new ProjectResult { Barcode1 = "old" }), 8);
        await results.InsertAsync(new ProjectResult { Barcode1 = "new" });

        // BarcodeViewModel's hourly timer: at most `size` logs older than the date per run (then its on-screen log line).
        Assert.Equal("7", station.Get<IConfigurationRoot>().GetSection("dbconfig:logSavedDays").Value);
        var barcodes = Station.Bare<BarcodeViewModel>(("_logService", logs));
        Station.StoppedAtWpf(Station.Call(barcodes, "ClearDate", DateTime.Now.AddDays(-7), 2));
        Assert.Equal(2, await logs.GetCountAsync());

        // MainViewModel's hourly clean-up: logs, records and DataLogs files older than seven days.
        var dataLogs = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "DataLogs")).FullName;
        var oldFile = Path.Combine(dataLogs, "Error_old.log");
        var newFile = Path.Combine(dataLogs, "Error_new.log");
        File.WriteAllText(oldFile, "");
        File.WriteAllText(newFile, "");
        File.SetLastWriteTime(oldFile, DateTime.Now.AddDays(-8));
        try
        {
            var main = Station.Bare<MainViewModel>(("_logService", logs), ("_projectResultService", results), ("_logger", NullLogger.Instance));
            Assert.Null(Station.Call(main, "ClearDatabase"));
            Assert.Equal("d1", Assert.Single(await logs.GetListAsync()).Message);
            Assert.Equal("new", Assert.Single(await results.GetListAsync()).Barcode1);
            Assert.False(File.Exists(oldFile));
            Assert.True(File.Exists(newFile));
        }
        finally
        {
            Directory.Delete(dataLogs, true);
        }
    }

    private sealed class RecordingDialogs(List<(string, string)> shown) : IDialogService
    {
        public void ShowDialog(string name, IDialogParameters? parameters, Action<IDialogResult> callback) =>
            shown.Add((name, parameters!.GetValue<string>("title")));
    }
}
