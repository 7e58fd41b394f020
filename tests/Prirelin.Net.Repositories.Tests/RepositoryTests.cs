/*
 * Integration tests that start the repositories module on a fresh SQLite file through _station and
 * check several things: the schema migration, the generic repository's stamping, lookups, paging,
 * updates and deletes, and the navigation inserts, navigation updates and column updates that the
 * application's modules issue on the shared client. xUnit builds a new instance of the class for
 * every test, so each test owns one Station and one database and never sees another test's rows.
 * Start migrates the schema and returns the client. Tests that use IRepository resolve it from the
 * station's container only after Start has run.
 */
using Prirelin.Net.Entities.Ingredients;
using Prirelin.Net.Entities.Logs;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Records;
using Prirelin.Net.Entities.Systems;
using Prism.Ioc;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

namespace Prirelin.Net.Repositories.Tests;

/// <summary>
/// Prirelin.Net.Repositories's module on a temporary SQLite file, its repository, and the chains the modules write on
/// PrismProvider.DB (the same client), each as the module's file writes it.
/// </summary>
public class RepositoryTests : IDisposable
{
    /// <summary>
    /// Created per test instance and released by Dispose below, so each test's database lives
    /// exactly as long as that test.
    /// </summary>
    private readonly Station _station = new();

    public void Dispose() => _station.Dispose();

    [Fact]
    public void Migration_creates_the_entity_tables_and_adds_the_columns_a_newer_entity_has()
    {
        // A file from an older version, whose Log table lacks the columns added since.
        _station.Sql("CREATE TABLE Log (Id INTEGER PRIMARY KEY, Message TEXT, CreateTime TEXT);" +
                     "INSERT INTO Log VALUES (7, 'kept', '2024-01-02 03:04:05')").Dispose();

        // Start runs the migration over the file prepared above, so the old Log table and its row
        // must come through it rather than being replaced.
        var db = _station.Start();

        // CreateTime is checked on every entity table, so newly created tables and the upgraded
        // Log table both count as migrated.
        foreach (var table in new[] { "ProjectConfig", "FlowLinePosition", "GradingTray", "Ingredient", "Log", "SystemConfig", "VirtualIdRecord", "BarcodeRecord" })
            Assert.Contains("CreateTime", _station.Columns(table));
        Assert.Contains("Camera1Height", _station.Columns("ProjectConfig"));
        Assert.Contains("Callsite", _station.Columns("Log"));
        // The row written before migration still reads back through the entity type, with its
        // message and its timestamp text parsed into CreateTime.
        var kept = db.Queryable<Log>().First(m => m.Id == 7);
        Assert.Equal("kept", kept.Message);
        Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), kept.CreateTime);
        // Callsite is null because the old row had no value for the column the migration added.
        Assert.Null(kept.Callsite);
    }

    [Fact]
    public void Migration_creates_the_tables_of_every_assembly_named_entities()
    {
        // A second entity assembly, "Site.Entities" with one tagged type, and "Site.App" that uses it.
        var entities = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Site.Entities"), AssemblyBuilderAccess.Run);
        // SiteRecord is public and carries EntityOrmAttribute, built from its parameterless
        // constructor, and gets one long Id property, so the migration has a type with exactly one
        // known column to create.
        var record = entities.DefineDynamicModule("Site.Entities").DefineType("SiteRecord", TypeAttributes.Public);
        record.SetCustomAttribute(new CustomAttributeBuilder(typeof(EntityOrmAttribute).GetConstructor(Type.EmptyTypes)!, Array.Empty<object>()));
        // The backing field and both accessors are emitted by hand; the get_ and set_ names with
        // SpecialName make them ordinary accessors of the Id property defined below.
        var field = record.DefineField("_id", typeof(long), FieldAttributes.Private);
        var get = record.DefineMethod("get_Id", MethodAttributes.Public | MethodAttributes.SpecialName, typeof(long), Type.EmptyTypes);
        var il = get.GetILGenerator();
        // Getter body: load this, load _id, return it.
        il.Emit(OpCodes.Ldarg_0); il.Emit(OpCodes.Ldfld, field); il.Emit(OpCodes.Ret);
        var set = record.DefineMethod("set_Id", MethodAttributes.Public | MethodAttributes.SpecialName, null, new[] { typeof(long) });
        il = set.GetILGenerator();
        // Setter body: load this and the incoming value, store it into _id, return.
        il.Emit(OpCodes.Ldarg_0); il.Emit(OpCodes.Ldarg_1); il.Emit(OpCodes.Stfld, field); il.Emit(OpCodes.Ret);
        var id = record.DefineProperty("Id", PropertyAttributes.None, typeof(long), null);
        id.SetGetMethod(get);
        id.SetSetMethod(set);
        // CreateType finishes the type, and Holder's field below needs the finished SiteRecord.
        var recordType = record.CreateType();
        // Site.App refers to the entity assembly only through Holder's public field of type
        // SiteRecord.
        var app = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Site.App"), AssemblyBuilderAccess.Run);
        var holder = app.DefineDynamicModule("Site.App").DefineType("Holder", TypeAttributes.Public);
        holder.DefineField("Record", recordType, FieldAttributes.Public);
        holder.CreateType();
        // A dynamic assembly can't be located by name, so this handler returns the builder
        // whenever an assembly whose name starts with Site.Entities is requested, for example
        // while Holder's field type is being resolved.
        ResolveEventHandler resolve = (_, e) => e.Name!.StartsWith("Site.Entities") ? entities : null;
        AppDomain.CurrentDomain.AssemblyResolve += resolve;
        try
        {
            _station.Start();
        }
        finally
        {
            // AssemblyResolve is process-wide, so the handler is removed in finally to keep it
            // from reaching other tests even when Start throws.
            AppDomain.CurrentDomain.AssemblyResolve -= resolve;
        }

        // SiteRecord got its Id column and the built-in BarcodeRecord table still got CreateTime,
        // so the extra tagged type is migrated alongside the built-in entities.
        Assert.Contains("Id", _station.Columns("SiteRecord"));
        Assert.Contains("CreateTime", _station.Columns("BarcodeRecord"));
    }

    [Fact]
    public async Task Repository_stamps_ids_and_times_finds_pages_updates_and_deletes()
    {
        _station.Start();
        var repo = _station.Container.Resolve<IRepository<BarcodeRecord>>();
        // CreateTime comes back with zero milliseconds, so a stamp can fall up to a second before
        // the insert; opening the window one second early keeps InRange from failing on that.
        var before = DateTime.Now.AddSeconds(-1);
        var rows = new List<BarcodeRecord>();
        // Trays 2, 3, 1, 2, 3, 1 for layers 1 to 6.
        for (var i = 1; i <= 6; i++)
            rows.Add(await repo.InsertAsync(new BarcodeRecord { Barcode = "B" + i, TrayNo = i % 3 + 1, Layer = i }));

        // Each insert returns the stored entity with Id and CreateTime filled in. i % 3 + 1 gives
        // i=1 → 2, i=2 → 3, i=3 → 1, and so on.
        Assert.All(rows, r =>
        {
            Assert.True(r.Id > 0);
            Assert.InRange(r.CreateTime!.Value, before, DateTime.Now);
            Assert.Equal(0, r.CreateTime.Value.Millisecond);
        });
        // Six distinct ids show that every insert got its own key.
        Assert.Equal(6, rows.Select(r => r.Id).Distinct().Count());
        Assert.Equal("B4", (await repo.FindByKeyAsync(rows[3].Id)).Barcode);
        // TrayNo 1 comes from i = 3 and i = 6, so the filter returns B3 and B6; Order makes the
        // check independent of row order.
        Assert.Equal(new[] { "B3", "B6" }, (await repo.GetListAsync(m => m.TrayNo == 1)).Select(r => r.Barcode).Order());

        // Layers above 1, newest layer first, page 2 of 2 rows: layers 4 and 3 of 5.
        var page = await repo.GetPagedInfoListAsync(2, 2, m => m.Layer > 1, "Layer", isDesc: true);
        // Layer > 1 keeps layers 2 to 6, a total of 5. Sorted descending they run 6, 5, 4, 3, 2,
        // and the second page of size 2 holds 4 and 3.
        Assert.Equal(5, page.Total);
        Assert.Equal(new[] { 4, 3 }, page.Data.Select(r => r.Layer));

        var edited = rows[0];
        edited.BatchNo = "batch";
        // UpdateAsync writes the edited entity and stamps EditTime, which the re-read shows inside
        // the same time window.
        Assert.True(await repo.UpdateAsync(edited));
        var stored = await repo.FindByKeyAsync(edited.Id);
        Assert.Equal("batch", stored.BatchNo);
        Assert.InRange(stored.EditTime!.Value, before, DateTime.Now);

        // Deletes by entity, by several entities and by predicate: B1 goes first, then B2 and B3,
        // then tray 1 takes B6, leaving B4 and B5.
        Assert.True(await repo.DeleteAsync(rows[0]));
        Assert.Null(await repo.FindByKeyAsync(rows[0].Id));
        Assert.True(await repo.DeleteManyAsync(new[] { rows[1], rows[2] }));
        Assert.True(await repo.DeleteAsync(m => m.TrayNo == 1));
        Assert.Equal(new[] { "B4", "B5" }, (await repo.GetListAsync()).Select(r => r.Barcode).Order());
        // Once no row matches the predicate, the delete removes nothing and returns false, so the
        // result reports whether any row went.
        Assert.False(await repo.DeleteAsync(m => m.TrayNo == 1));
    }

    [Fact]
    public void Old_logs_go_in_batches_through_the_database_managers_sub_query_delete()
    {
        var db = _station.Start();
        // Five logs m0 to m4 get ascending ids, so the three lowest ids are m0, m1 and m2.
        for (var i = 0; i < 5; i++) db.Insertable(new Log { Message = "m" + i }).ExecuteCommand();
        var aged = db.Queryable<Log>().ToList().Select(l => l.Id).Order().Take(3).ToList();
        var old = DateTime.Now.AddDays(-10);
        // Those three are pushed ten days back, and the other two keep their fresh CreateTime.
        db.Updateable<Log>().SetColumns(it => new Log { CreateTime = old }).Where(it => aged.Contains(it.Id)).ExecuteCommand();

        // Application.Databases DatabaseManager.ClearDate(date, size).
        int ClearDate(DateTime date, int size) =>
            db.Deleteable<Log>().In(it => it.Id, db.Queryable<Log>().Where(m => m.CreateTime < date).Skip(0).Take(size).Select(it => it.Id)).ExecuteCommand();

        // ClearDate deletes by Id through a sub-query that takes at most size ids older than the
        // date, so each call removes a bounded batch. The first call takes 2 of the 3 aged rows
        // and leaves 3 rows; the second finds one aged row left and returns 1.
        var keepFrom = DateTime.Now.AddDays(-7);
        Assert.Equal(2, ClearDate(keepFrom, 2));
        Assert.Equal(3, db.Queryable<Log>().Count());
        Assert.Equal(1, ClearDate(keepFrom, 2));
        // Only the two logs that were never aged survive both batches.
        Assert.Equal(new[] { "m3", "m4" }, db.Queryable<Log>().ToList().Select(l => l.Message).Order());
    }

    [Fact]
    public void A_project_reads_back_with_its_child_lists_and_each_grading_machine_with_its_own_trays()
    {
        var db = _station.Start();
        // Application.Config ProjectConfigViewModel's import.
        ProjectConfig Import(ProjectConfig entity) => db
            .InsertNav(entity)
            .Include(m => m.Ingredients)
            .Include(m => m.GradingTrays)
            .Include(m => m.Grading2Trays)
            .Include(m => m.FlowLinePositions)
            .ExecuteReturnEntity();
        // Application.Config ProjectViewModel's list.
        List<ProjectConfig> Projects() => db.Queryable<ProjectConfig>()
            .Includes(m => m.FlowLinePositions)
            .Includes(k => k.Ingredients)
            .Includes(x => x.Grading2Trays.Where(h => h.DeviceIndex == 2).ToList())
            .Includes(y => y.GradingTrays.Where(n => n.DeviceIndex == 1).ToList())
            .ToList();

        // Import saves the project and, through the Include calls, each child list in the same
        // call, then returns the project with its new Id. Projects reads projects back with device
        // 1 trays in GradingTrays and device 2 trays in Grading2Trays, selected by the DeviceIndex
        // filters.
        var a = Import(new ProjectConfig
        {
            ProjectName = "A",
            FlowLinePositions = new() { new() { Index = 1, Name = "in" }, new() { Index = 2, Name = "out" } },
            Ingredients = new() { new() { LayerNo = "1" }, new() { LayerNo = "2" }, new() { LayerNo = "3" } },
            GradingTrays = new() { new() { DeviceIndex = 1, Index = 2 }, new() { DeviceIndex = 1, Index = 1 } },
            Grading2Trays = new() { new() { DeviceIndex = 2, Index = 11 } },
        });
        // An export of A imported again: a new project whose children are new rows too.
        var copy = Projects().Single();
        // Setting Id to 0 makes the read-back project insert as a second project. Its children are
        // left as read, and the checks below show both projects ending with full sets of their
        // own.
        copy.Id = 0;
        copy.ProjectName = "A copy";
        var b = Import(copy);

        var projects = Projects();
        Assert.Equal(2, projects.Count);
        Assert.NotEqual(a.Id, b.Id);
        // The original and the copy each have two device 1 trays, one device 2 tray, two positions
        // and three ingredients whose ProjectId points at that project.
        foreach (var p in projects)
        {
            Assert.Equal(new[] { 1, 2 }, p.GradingTrays!.Select(t => t.Index).Order());
            Assert.Equal(11, Assert.Single(p.Grading2Trays!).Index);
            Assert.Equal(new[] { "in", "out" }, p.FlowLinePositions!.Select(f => f.Name).Order());
            Assert.Equal(3, p.Ingredients!.Count);
            Assert.All(p.Ingredients, i => Assert.Equal(p.Id, i.ProjectId));
        }
    }

    [Fact]
    public void Saving_a_project_replaces_its_layer_ingredients_and_leaves_its_trays()
    {
        var db = _station.Start();
        // The project starts with two ingredients and one grading tray, all inserted through the
        // navigation insert.
        var project = db.InsertNav(new ProjectConfig
        {
            ProjectName = "P",
            Ingredients = new() { new() { LayerNo = "1" }, new() { LayerNo = "2" } },
            GradingTrays = new() { new() { DeviceIndex = 1, Index = 1 } },
        }).Include(m => m.Ingredients).Include(m => m.GradingTrays).ExecuteReturnEntity();

        // Application.Config ProjectConfigViewModel.UpdateProject: the layers come back as new ingredients.
        project.ProjectName = "P2";
        // GradingTrays is nulled but not included in UpdateNav, so the stored tray stays; only the
        // Ingredients list is synchronised.
        project.GradingTrays = null;
        project.Ingredients = new() { new Ingredient { ProjectId = project.Id, LayerNo = "1", Angle = "90" } };
        Assert.True(db.UpdateNav(project).Include(m => m.Ingredients).ExecuteCommand());

        var stored = db.Queryable<ProjectConfig>().Includes(k => k.Ingredients).Includes(y => y.GradingTrays).ToList().Single();
        Assert.Equal("P2", stored.ProjectName);
        Assert.Equal("90", Assert.Single(stored.Ingredients!).Angle);
        Assert.Single(stored.GradingTrays!);
        // The table holds a single Ingredient row, so the two old layers were removed and not kept
        // beside the new one.
        Assert.Single(db.Queryable<Ingredient>().ToList());
    }

    [Fact]
    public async Task InsertOrUpdate_inserts_new_entities_and_updates_stored_ones()
    {
        _station.Start();
        var repo = _station.Container.Resolve<IRepository<SystemConfig>>();
        var config = new SystemConfig { LogKeepDays = 7 };
        // An entity with no Id is inserted, counted as 1, and gets its new Id set on the same
        // object.
        Assert.Equal(1, await repo.InsertOrUpdateAsync(config));
        Assert.True(config.Id > 0);

        config.LogKeepDays = 30;
        // The stored config is updated to 30 and the new one is inserted with 1; the count of 2
        // covers both kinds of row.
        Assert.Equal(2, await repo.InsertOrUpdateManyAsync(new List<SystemConfig> { config, new() { LogKeepDays = 1 } }));

        // Value 7 is gone because the first row was updated in place rather than duplicated.
        Assert.Equal(new[] { 1, 30 }, (await repo.GetListAsync()).Select(c => c.LogKeepDays).Order());
    }

    [Fact]
    public async Task Many_entities_given_as_an_array_or_a_query_are_inserted_saved_and_updated()
    {
        _station.Start();
        var repo = _station.Container.Resolve<IRepository<BarcodeRecord>>();
        Assert.Equal(2, await repo.InsertManyAsync(new[] { new BarcodeRecord { Barcode = "A1" }, new BarcodeRecord { Barcode = "A2" } }));
        // From 500 rows on the bulk copy takes them.
        Assert.Equal(500, await repo.InsertManyAsync(Enumerable.Range(0, 500).Select(i => new BarcodeRecord { Barcode = "Q" + i })));
        // 2 rows plus 500 rows make 502.
        Assert.Equal(502, await repo.GetCountAsync());

        var two = await repo.GetListAsync(m => m.Barcode == "A1" || m.Barcode == "A2");
        two.ForEach(r => r.BatchNo = "batch");
        // UpdateManyAsync takes an array and counts one per updated row.
        Assert.Equal(2, await repo.UpdateManyAsync(two.ToArray()));
        two[0].Layer = 5;
        // two[0] still carries BatchNo batch when its Layer changes, so the update keeps it; A3 is
        // new and is inserted, bringing the count to 503.
        Assert.Equal(2, await repo.InsertOrUpdateManyAsync(new[] { two[0], new BarcodeRecord { Barcode = "A3" } }));

        Assert.Equal(new[] { "batch", "batch" }, (await repo.GetListAsync(m => m.Barcode == "A1" || m.Barcode == "A2")).Select(r => r.BatchNo));
        Assert.Equal(5, (await repo.FindByKeyAsync(two[0].Id)).Layer);
        Assert.Equal(503, await repo.GetCountAsync());
    }

    [Fact]
    public void Enabling_a_project_disables_the_others_and_keeps_their_settings()
    {
        var db = _station.Start();
        var a = db.Insertable(new ProjectConfig { ProjectName = "A", IsEnabled = true, MaxTrays = 4 }).ExecuteReturnEntity();
        var b = db.Insertable(new ProjectConfig { ProjectName = "B" }).ExecuteReturnEntity();

        // Application.Config ProjectViewModel: enabling B resets every project, then enables B.
        var reset = db.Updateable<ProjectConfig>()
            .SetColumns(it => new ProjectConfig() { IsEnabled = false }).Where(it => it.Id > 0)
            .ExecuteCommand();
        var result = db.Updateable<ProjectConfig>()
            .SetColumns(it => new ProjectConfig() { IsEnabled = true }).Where(it => it.Id == b.Id)
            .ExecuteCommand();

        // The reset's Where matches every row with a positive Id, here both projects, so it
        // reports 2; the enable then matches only B.
        Assert.Equal(2, reset);
        Assert.Equal(1, result);
        var stored = db.Queryable<ProjectConfig>().ToList();
        Assert.Equal("B", stored.Single(p => p.IsEnabled).ProjectName);
        // SetColumns writes only IsEnabled, so A's MaxTrays of 4 survives the reset.
        Assert.Equal(4, stored.Single(p => p.Id == a.Id).MaxTrays);
    }
}
