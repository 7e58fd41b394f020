/*
 * Tests that drive the config screens' view models, resolved from the shared container, and the
 * storage steps those view models hand their data to, all against the SQLite database behind
 * PrismProvider.DB. The helpers Rows, Create, TrayDialog and Store repeat the steps of the list
 * refresh, project creation, tray dialog opening and tray confirm, so a test can chain them: it
 * creates a project, opens dialogs from that project's counts, stores the trays, then reads
 * everything back as the list does. The tests share one database, one dialog recorder and the
 * static queue state, so each one finds its own rows by id or name, or, for the system settings,
 * deletes the table's rows first.
 */
using System.Reflection;
using Application.Config.Models;
using Application.Config.ViewModels;
using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Types;
using Cores.Enums;
using Cores.Helpers;
using Cores.Ioc;
using Cores.Liscenses;
using Mapster;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Systems;
using Prism.Services.Dialogs;
using Xunit;

namespace Application.Config.Tests;

/// <summary>
/// ProjectConfigViewModel and ConfigViewModel hold Visibility fields, so neither loads here; the project list's
/// refresh and every Confirm of the dialogs name a message box or PopupBox (a WPF window), so they do not compile
/// here. What runs is driven as the program drives it; for the rest, the data each step hands to the next.
/// </summary>
public class ConfigTests
{
    private static Prism.Ioc.IContainerProvider Container => Config.Container;

    /// <summary>
    /// Forces the lazy in Config, so that the licence registration and the PrismProvider
    /// construction run before a test reaches PrismProvider.DB or Config.Dialogs.
    /// </summary>
    public ConfigTests() => _ = Config.Container;

    /// <summary>The list's rows as ProjectViewModel.FreshDatas reads and maps them.</summary>
    private static List<ProjectConfigModel> Rows() => PrismProvider.DB.Queryable<ProjectConfig>()
        .Includes(m => m.FlowLinePositions)
        .Includes(k => k.Ingredients)
        .Includes(x => x.Grading2Trays.Where(h => h.DeviceIndex == 2).ToList())
        .Includes(y => y.GradingTrays.Where(n => n.DeviceIndex == 1).ToList())
        .ToList()
        .Select(entity =>
        {
            // The includes come back in storage order, and the first test stores index 2 before
            // index 1, so without these sorts the list would show rows out of order.
            entity.FlowLinePositions = entity.FlowLinePositions.OrderBy(x => x.Index).ToList();
            entity.GradingTrays = entity.GradingTrays.OrderBy(x => x.Index).ToList();
            entity.Grading2Trays = entity.Grading2Trays.OrderBy(x => x.Index).ToList();
            return entity.Adapt<ProjectConfigModel>();
        }).ToList();

    /// <summary>ProjectConfigViewModel.CreateProjectCommand: the model inserted, the stored one back as the model.</summary>
    private static ProjectConfigModel Create(string name)
        => PrismProvider.DB.Insertable(new ProjectConfigModel { ProjectName = name, GradingCount = 3, Grading2Count = 2 }.Adapt<ProjectConfig>())
            .ExecuteReturnEntity().Adapt<ProjectConfigModel>();

    /// <summary>The tray dialog opened as the project editor opens it for machine 1 or 2.</summary>
    private static GradingTrayInfoViewModel TrayDialog(ProjectConfigModel project, GradingDeviceType device, OperationType type, GradingTrayModel? data = null)
    {
        // A fresh dialog is resolved for each opening because OnDialogOpened fills its state from
        // the parameters.
        var dialog = Container.Resolve<GradingTrayInfoViewModel>();
        var machine2 = device == GradingDeviceType.Grading2;
        // The counts come from Create: GradingCount 3 and Grading2Count 2. Machine 1 offers trays
        // 1..3. Machine 2 starts at countStart 4 and offers 2 numbers, so 4 and 5. With no trays
        // stored yet, the index is 0+1 = 1 on machine 1 and 0+3+1 = 4 on machine 2. For an Insert,
        // data is null.
        dialog.OnDialogOpened(new DialogParameters
        {
            { "type", type }, { "deviceIndex", device }, { "id", project.Id }, { "data", data! },
            { "index", machine2 ? project.Grading2Trays.Count + project.GradingCount + 1 : project.GradingTrays.Count + 1 },
            { "count", machine2 ? project.Grading2Count : project.GradingCount },
            { "countStart", machine2 ? project.GradingCount + 1 : 1 },
        });
        return dialog;
    }

    /// <summary>What the tray dialog's Confirm stores for an add or copy.</summary>
    private static GradingTrayModel Store(GradingTrayInfoViewModel dialog)
    {
        var tray = dialog.Data.Adapt<GradingTray>();
        // The cast device type is the value Rows filters on: DeviceIndex 1 loads into GradingTrays
        // and 2 into Grading2Trays.
        tray.DeviceIndex = (int)dialog.deviceType;
        // The stored row, with its id, is adapted back so the caller can add it to the project's
        // list; later TrayDialog calls count that list to get the next index.
        return PrismProvider.DB.Insertable(tray).ExecuteReturnEntity().Adapt<GradingTrayModel>();
    }

    [Fact]
    public void ProjectList_AddOpensTheEditorForANewProject_AndEachRowCarriesItsOrderedRowsAndItsPassword()
    {
        var list = Container.Resolve<ProjectViewModel>();
        list.AddCommand.Execute(null);
        // Last is used because the recorder is shared and earlier tests may already have recorded
        // dialogs.
        var (name, parameters) = Config.Dialogs.Shown.Last();
        Assert.Equal(("ProjectConfigView", "添加项目(红字栏目必填)"), (name, parameters.GetValue<string>("title")));
        // The editor loads a "model" only for its Update; Add is its Insert.
        Assert.Equal(OperationType.Insert, parameters.GetValue<OperationType>("type"));
        Assert.Equal("项目列表", list.Title);

        var db = PrismProvider.DB;
        var project = Create("list");
        // The trays are stored out of order on purpose. Machine 1 holds indexes 2 and 1, which
        // Rows must sort to 1, 2. Machine 2 holds only index 4.
        foreach (var (device, index) in new[] { (2, 4), (1, 2), (1, 1) })
            db.Insertable(new GradingTray { ProjectConfigId = project.Id, DeviceIndex = device, Index = index }).ExecuteCommand();
        var saved = project.Adapt<ProjectConfig>();
        // The password is stored in ExtraProperty behind a "p:" prefix; GetPassword strips that
        // prefix.
        saved.ExtraProperty = "p:s3cret";
        db.Updateable(saved).ExecuteCommand();
        var bare = Create("bare");

        var row = Rows().Single(m => m.Id == project.Id);
        Assert.Equal(new[] { 1, 2 }, row.GradingTrays.Select(t => t.Index));
        Assert.Equal(4, Assert.Single(row.Grading2Trays).Index);
        // What the password prompt of enable, edit and delete compares the answer with.
        Assert.Equal("s3cret", row.GetPassword());
        // A project whose ExtraProperty was never set reads back the password 123456.
        Assert.Equal("123456", Rows().Single(m => m.Id == bare.Id).GetPassword());
        // A stored value with no colon is the password itself; one with a colon in it, all after "p:".
        Assert.Equal(("s3cret", "a:b"), (new ProjectConfigModel { ExtraProperty = "s3cret" }.GetPassword(), new ProjectConfigModel { ExtraProperty = "p:a:b" }.GetPassword()));
    }

    [Fact]
    public void ProjectEditor_SavesWithItsIngredients_AndAnExportedFileImportsAsANewDisabledProject_WhileABadFileDoesNot()
    {
        var db = PrismProvider.DB;
        var data = Create("export");
        data.IsEnabled = true;
        data.DataWriteFailedCount = 20;
        data.FlowLinePositions.Add(db.Insertable(new FlowLinePosition { ProjectConfigId = data.Id, Index = 1, Name = "位置1" }).ExecuteReturnEntity().Adapt<FlowLinePositionModel>());
        data.GradingTrays.Add(Store(TrayDialog(data, GradingDeviceType.Grading1, OperationType.Insert)));
        data.Grading2Trays.Add(Store(TrayDialog(data, GradingDeviceType.Grading2, OperationType.Insert)));
        // The ingredient exists only in memory here; it reaches the database through the UpdateNav
        // below.
        data.Ingredients.Add(new IngredientModel { ProjectId = data.Id, LayerNo = "1", Angle = data.AngleOkCmd, Flip = data.FlipNgCmd, Rotate = data.RotateLeftCmd });

        // UpdateProject: the password into ExtraProperty, the project with its ingredients.
        var entity = data.Adapt<ProjectConfig>();
        entity.ExtraProperty = "p:s3cret";
        // UpdateNav with Include(Ingredients) writes the project row and its ingredient rows. The
        // position and the trays were stored earlier, each on its own.
        Assert.True(db.UpdateNav(entity).Include(m => m.Ingredients).ExecuteCommand());
        var saved = Rows().Single(m => m.Id == data.Id);
        // 20u matches the unsigned type of DataWriteFailedCount; with a plain int, the tuple
        // comparison would fail.
        Assert.Equal((20u, "s3cret", "1"), (saved.DataWriteFailedCount, saved.GetPassword(), Assert.Single(saved.Ingredients).LayerNo));

        // Export, then import as ImportProjectCommand does.
        var file = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.galvevex");
        JsonHelper.Save(saved.Adapt<ProjectConfig>(), file);
        var imported = JsonHelper.Load<ProjectConfig>(file)!;
        // Resetting the Id makes InsertNav create a new project instead of writing to the exported
        // project's id.
        imported.Id = 0;
        imported.IsEnabled = false;
        imported = db.InsertNav(imported).Include(m => m.Ingredients).Include(m => m.GradingTrays).Include(m => m.Grading2Trays)
            .Include(m => m.FlowLinePositions).ExecuteReturnEntity();
        var copy = Rows().Single(m => m.Id == imported.Id);
        Assert.NotEqual(data.Id, copy.Id);
        Assert.False(copy.IsEnabled);
        Assert.Equal(("export", "s3cret"), (copy.ProjectName, copy.GetPassword()));
        // The copied trays keep the indexes the dialogs gave them: 1 on machine 1 and 0+3+1 = 4 on
        // machine 2.
        Assert.Equal((1, 4), (Assert.Single(copy.GradingTrays).Index, Assert.Single(copy.Grading2Trays).Index));
        Assert.Equal(("位置1", "1"), (Assert.Single(copy.FlowLinePositions).Name, Assert.Single(copy.Ingredients).LayerNo));
        // The original still has exactly one machine-1 tray, so the import added rows of its own
        // rather than taking over the original's.
        Assert.Single(Rows().Single(m => m.Id == data.Id).GradingTrays);

        // A file that holds no project reads as none ("文件读取失败"); one that is not JSON throws out of the command.
        File.WriteAllText(file, "null");
        // The JSON literal null deserialises to null, which the import reports as a failed read.
        Assert.Null(JsonHelper.Load<ProjectConfig>(file));
        File.WriteAllText(file, "not a project");
        Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => JsonHelper.Load<ProjectConfig>(file));
        File.Delete(file);
    }

    [Fact]
    public void RowEditors_OpenAsTheProjectEditorOpensThem_ForPositionsAndTheTraysOfMachines1And2()
    {
        var project = Create("rows");
        var position = Container.Resolve<FlowLineInfoViewModel>();
        // The position dialog offers the names in VirRecordNames.Names as its device choices.
        Assert.Equal(VirRecordNames.Names, position.DeviceInfos);
        position.OnDialogOpened(new DialogParameters { { "type", OperationType.Insert }, { "index", 1 }, { "id", project.Id } });
        Assert.Equal((1, project.Id), (position.Data.Index, position.Data.ProjectConfigId));
        var row = new FlowLinePositionModel { Id = 7, ProjectConfigId = project.Id, Index = 1, Name = "位置3", VirtualAddr = "D100" };
        position = Container.Resolve<FlowLineInfoViewModel>();
        position.OnDialogOpened(new DialogParameters { { "type", OperationType.Update }, { "data", row } });
        Assert.Equal((7L, "位置3", "D100"), (position.Data.Id, position.Data.Name, position.Data.VirtualAddr));
        // Editing the dialog's Data leaves the row passed in unchanged, so Update works on a copy
        // of the row.
        position.Data.VirtualAddr = "D200";
        Assert.Equal("D100", row.VirtualAddr);
        position = Container.Resolve<FlowLineInfoViewModel>();
        // A Copy takes its fields from data but its index and project id from the parameters, so
        // the copied position lands at index 2.
        position.OnDialogOpened(new DialogParameters { { "type", OperationType.Copy }, { "data", row }, { "index", 2 }, { "id", project.Id } });
        Assert.Equal((2, "位置3"), (position.Data.Index, position.Data.Name));

        // Machine 1 offers trays 1..GradingCount, machine 2 the next Grading2Count numbers.
        var first = TrayDialog(project, GradingDeviceType.Grading1, OperationType.Insert);
        Assert.Equal(new[] { 1, 2, 3 }, first.DeviceInfos);
        first.Data.IsAngle = true;
        // Seen from the data, IsIgnoreCommand resets IsAngle on this fresh tray; on the machine-2
        // tray, which has IsIgnore set, it leaves IsFlip as it was.
        first.IsIgnoreCommand.Execute(null);
        Assert.False(first.Data.IsAngle);
        // Adding the stored tray matters: the copy dialog below counts GradingTrays to get its
        // index (1+1 = 2).
        project.GradingTrays.Add(Store(first));
        var second = TrayDialog(project, GradingDeviceType.Grading2, OperationType.Insert);
        Assert.Equal(new[] { 4, 5 }, second.DeviceInfos);
        // The index is 0 machine-2 trays + GradingCount 3 + 1 = 4.
        Assert.Equal(4, second.Data.Index);
        second.Data.IsIgnore = true;
        second.Data.IsFlip = true;
        second.IsIgnoreCommand.Execute(null);
        Assert.True(second.Data.IsFlip);
        project.Grading2Trays.Add(Store(second));

        var edit = TrayDialog(project, GradingDeviceType.Grading2, OperationType.Update, project.Grading2Trays[0]);
        Assert.Equal((project.Grading2Trays[0].Id, GradingDeviceType.Grading2), (edit.Data.Id, edit.deviceType));
        var copy = TrayDialog(project, GradingDeviceType.Grading1, OperationType.Copy, project.GradingTrays[0]);
        // The copy starts with Id 0, so Store inserts a new row instead of overwriting the source
        // tray.
        Assert.Equal((0L, 2), (copy.Data.Id, copy.Data.Index));
        Store(copy);
        edit.Data.Name = "NG";
        var tray = edit.Data.Adapt<GradingTray>();
        tray.DeviceIndex = (int)edit.deviceType;
        // The update matches on the tray's key and must change exactly one row.
        Assert.Equal(1, PrismProvider.DB.Updateable(tray).ExecuteCommand());

        var listed = Rows().Single(m => m.Id == project.Id);
        Assert.Equal(new[] { 1, 2 }, listed.GradingTrays.Select(t => t.Index));
        // The edited name is stored, and the IsFlip kept by IsIgnoreCommand survives the round
        // trip.
        Assert.Equal((4, "NG", true), (listed.Grading2Trays[0].Index, listed.Grading2Trays[0].Name, listed.Grading2Trays[0].IsFlip));
    }

    [Fact]
    public void SystemSettings_TheStoredRowReadsIntoTheScreensModel_AndItsSaveUpdatesThatRow()
    {
        var db = PrismProvider.DB;
        // Other tests may leave SystemConfig rows behind, so the table is emptied first; otherwise
        // the Single at 682 could fail.
        db.Deleteable<SystemConfig>().Where(m => m.Id > 0).ExecuteCommand();
        // ConfigViewModel's constructor: the first row, or a default one inserted.
        db.Insertable(new SystemConfig { LogKeepDays = 7 }).ExecuteCommand();
        var data = db.Queryable<SystemConfig>().Where(m => m.Id > 0).First().Adapt<SystemConfigModel>();
        Assert.Equal(7, data.LogKeepDays);

        // ConfirmCommand.
        data.LogKeepDays = 3;
        data.DataBaseKeepDays = 30;
        // The update matches on the Id adapted back from the model, so it rewrites the row that
        // was read.
        Assert.Equal(1, db.Updateable(data.Adapt<SystemConfig>()).ExecuteCommand());
        var stored = Assert.Single(db.Queryable<SystemConfig>().ToList());
        Assert.Equal((3, 30), (stored.LogKeepDays, stored.DataBaseKeepDays));
    }

    [Fact]
    public void Licence_TheDialogShowsTheMachineCodeAsUnregistered_AndAWrongKeyIsRefused()
    {
        var help = Container.Resolve<HelpViewModel>();
        Assert.Equal(LicenceHelper.GetComputerInfoStr(), help.RegisterCode);
        Assert.Equal(("未注册", "V1.16.1"), (help.RegisterDate, help.Version));

        // RegisterCommand hands the typed key to the service, then validates again.
        var licences = Container.Resolve<ILicenseService>();
        // The key has the machine code with a suffix that is not a valid key, and registering it
        // must throw.
        Assert.ThrowsAny<Exception>(() => licences.RegisterKeyInfo($"{help.RegisterCode}.AAAA"));
        Assert.False(licences.ValidateRegisterInfo().IsValidProject);
        // A newly resolved dialog reads the licence again and still shows the unregistered text.
        Assert.Equal("未注册", Container.Resolve<HelpViewModel>().RegisterDate);
    }

    [Fact]
    public void QueueGrading_TheFirstGradingEventSetsTheQueues_AYesClearsThemOnTheNextEventOnce_ANoLeavesThem()
    {
        var panel = Container.Resolve<QueueGradingViewModel>();
        var grading = PrismProvider.EventAggregator.GetEvent<GradingEvent>();
        // Each event carries tray 2 at act of 5 and tray 1 at 1 of 0; only tray 2's count varies
        // between events.
        List<TrayInfo> Trays(int act) => new() { new TrayInfo { TrayNo = 2, ActCount = act, MaxCount = 5 }, new TrayInfo { TrayNo = 1, ActCount = 1, MaxCount = 0 } };
        grading.Publish(Trays(5));
        // The first event only sets up the queues, ordered by tray number, with every layer at 0.
        Assert.Equal(new[] { (1, 0, true), (2, 0, false) }, QueueGradingInfo.GetTrayInfos().Select(q => (q.TrayNo, q.Layer, q.IsFull)));

        // No: ClearLineCommand returns after its prompt, nothing is marked.
        grading.Publish(Trays(3));
        Assert.Equal(0, QueueGradingInfo.GetTrayInfo(2)!.Layer);

        // Yes: ClearLineCommand marks the clear, which the next grading event applies.
        typeof(QueueGradingViewModel).GetField("_clearLine", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(panel, true);
        grading.Publish(Trays(5));
        // The clear is applied on this event: tray 2 moves to layer 5 and is full, and tray 1
        // moves to layer 1.
        Assert.Equal(new[] { (1, 1, true), (2, 5, true) }, QueueGradingInfo.GetTrayInfos().Select(q => (q.TrayNo, q.Layer, q.IsFull)));
        grading.Publish(Trays(2));
        // A further event with act 2 leaves layer 5 in place, which shows the clear was applied
        // only once.
        Assert.Equal(5, QueueGradingInfo.GetTrayInfo(2)!.Layer);
        // Keeps the panel reachable until the end of the test, so that a subscription held by weak
        // reference, as Prism's events hold by default, cannot be collected partway through.
        GC.KeepAlive(panel);
    }
}
