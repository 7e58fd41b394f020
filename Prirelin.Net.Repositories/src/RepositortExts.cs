/*
 * Sets up data access. AddSqlSugarClient configures snowflake ids, makes sure the SQLite file
 * exists, and registers one SqlSugarScope. That client's factory wires in the DataExecuting hook
 * and runs MigrationDb, which creates tables for every EntityOrmAttribute type found in assemblies
 * reachable by reference from the loaded ones. AddServices separately registers each
 * ServiceOrmAttribute type of this assembly under its interfaces.
 */
using Prirelin.Net.Repositories.Consts;
using Prism.Ioc;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Yitter.IdGenerator;

namespace Prirelin.Net.Repositories
{
    public static class RepositortExts
    {
        /// <summary>
        /// 转字符串
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static string ToDateTimeString(this DateTime d)
        {
            // Uses a 24-hour clock at whole-second precision; DataExecuting parses this text back
            // with Convert.ToDateTime to drop fractional seconds.
            return d.ToString("yyyy-MM-dd HH:mm:ss") ?? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); ;
        }

        /// <summary>
        /// 配置ORM
        /// </summary>
        /// <param name="services"></param>
        /// <returns></returns>
        public static IContainerRegistry AddSqlSugarClient(this IContainerRegistry services)
        {
            // 雪花Id
            YitIdHelper.SetIdGenerator(new IdGeneratorOptions
            {
                WorkerId = 1,
                SeqBitLength = 16,
            });

            //生成数据库在用户文件夹
            //SqlSugar Sqlite数据库的位置 放在用户盘里面的 .huli的db中 CreateSugarSqliteDb
            //创建检测系统数据库
            //生成数据库在用户文件夹
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),".huli\\db");
            var dbFullPath = Path.Combine(folder, "huli.grading.sqlite");
            // An empty file is created only on first run, and its absence is what marks the first
            // start.
            if (!File.Exists(dbFullPath))
            {
                Directory.CreateDirectory(folder);
                // File.Create returns an open stream; disposing it releases the handle so SQLite
                // can open the file later.
                File.Create(dbFullPath).Dispose();
                DbConsts.DbFirstIntiEnabled = true;
                Task.Delay(100).Wait();
            }

            // The factory runs once, on first resolve, so configuration and migration happen then
            // and not at registration.
            services.RegisterSingleton<ISqlSugarClient>(r =>
            {
                // IsAutoCloseConnection makes each operation open and close its own connection.
                var db = new SqlSugarScope(new ConnectionConfig
                {
                    DbType = DbType.Sqlite,
                    ConnectionString = "Data Source=" + dbFullPath,
                    IsAutoCloseConnection = true,
                    MoreSettings = new ConnMoreSettings()
                    {
                        IsAutoRemoveDataCache = true,
                        SqliteCodeFirstEnableDefaultValue =true,
                        SqliteCodeFirstEnableDescription=true,
                        SqliteCodeFirstEnableDropColumn=true
                    }
                },
             db =>
             {
                 //aop define
                 db.Aop.OnLogExecuting = (sql, pars) =>
                 {
                         return;
                 };

                 // SqlSugar calls this once per column of the entity being written.
                 db.Aop.DataExecuting = DataExecuting;

                 db.Aop.OnDiffLogEvent = it =>
                 {
                     var sql = it.Sql;
                     var pars = it.Parameters;
                     var json = it.BusinessData;
                     var beforeData = it.BeforeData; // 修改前记录
                     var afterData = it.AfterData; // 修改后记录
                     var time = it.Time;
                     var diffType = it.DiffType; // diffType=enum{insert、update、delete}
                 };
             });
                // Migration runs inside the factory, so tables exist before the first client is
                // handed out.
                MigrationDb(db,DbConsts.DbFirstIntiEnabled);
                return db;
            });

            // 注册 SqlSugar 仓储
            services.RegisterScoped(typeof(IRepository<>), typeof(SqlSugarRepository<>));

            return services;
        }

        /// <summary>
        /// The insert/update hook: stamps a snowflake Id on an object insert whose long key is 0, CreateTime on
        /// inserts and EditTime on inserts and updates. Prirelin.Wpf.Barcodes sets it on its own client too.
        /// </summary>
        public static void DataExecuting(object oldValue, DataFilterModel entityInfo)
        {
            // Operation types other than object insert and object update, such as expression-based
            // updates, pass through unchanged.
            switch (entityInfo.OperationType)
            {
                case DataFilterType.InsertByObject:
                    {
                        //自动雪花ID
                        if (entityInfo.EntityColumnInfo.IsPrimarykey && entityInfo.EntityColumnInfo.PropertyInfo.PropertyType == typeof(long))
                        {
                            var id = entityInfo.EntityColumnInfo.PropertyInfo.GetValue(entityInfo.EntityValue);
                            // Example: an entity with Id 0 gets YitIdHelper.NextId(), while Id 42
                            // is kept as given.
                            if (id == null || (long)id == 0)
                            {
                                entityInfo.SetValue(YitIdHelper.NextId());
                            }
                        }

                        //赋值创建时间
                        if (entityInfo.PropertyName == "CreateTime")
                        {
                            // The string round trip truncates to seconds: 10:15:30.789 is stored
                            // as 10:15:30.
                            entityInfo.SetValue(Convert.ToDateTime(ToDateTimeString(DateTime.Now)));
                        }

                        //赋值更新时间
                        if (entityInfo.PropertyName == "EditTime")
                        {
                            entityInfo.SetValue(Convert.ToDateTime(ToDateTimeString(DateTime.Now)));
                        }
                        break;
                    }

                // On update, CreateTime keeps whatever the entity object carries.
                case DataFilterType.UpdateByObject:
                    {
                        // 赋值更新时间
                        if (entityInfo.PropertyName == "EditTime")
                            entityInfo.SetValue(Convert.ToDateTime(ToDateTimeString(DateTime.Now)));
                        break;
                    }
            }
        }

        /// <summary>
        /// 自动迁移数据库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="createFirst">创建第一次</param>
        /// <returns></returns>
        public static bool MigrationDb(this ISqlSugarClient db,bool createFirst=false)
        {
            
            // Any failure is rethrown as a plain Exception that carries only the original message
            // text.
            try
            {
                var list = GetReferanceAssemblies(AppDomain.CurrentDomain);
                Type[] types = null;
                foreach (var item in list)
                {
                    // Every assembly whose name contains "Entities" adds its tagged types.
                    if (item.FullName.Contains("Entities"))
                    {
                        // This is a substring match on the full name, so every assembly whose name
                        // contains Entities adds its tagged types.
                        types = (types ?? new Type[0]).Concat(item.GetTypes().Where(p => p.IsDefined(typeof(EntityOrmAttribute)))).ToArray();
                    }
                }
                // With no tagged types found, no table work is done and the method still returns
                // true.
                if (types != null && types.Length > 0)
                {
                    // Gives string columns with no explicit length a default of 191. InitTables
                    // creates missing tables and alters existing ones to match.
                    db.CodeFirst.SetStringDefaultLength(191)
                        .InitTables(types);
                }

                return true;
            }
            catch (Exception e)
            {

                throw new Exception(e.Message);
            }


        }

        /// <summary>
        /// 扫描引用的相关项目
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        public static List<Assembly> GetReferanceAssemblies(this AppDomain domain)
        {
            // Only referenced assemblies are collected; a loaded assembly that no other assembly
            // references is not added itself.
            var list = new List<Assembly>() { };
            domain.GetAssemblies().ToList().ForEach(assembly => { GetReferanceAssemblies(assembly, list); });
            return list;
        }

        /// <summary>
        /// Walks references depth-first; the Contains check stops cycles and repeat visits.
        /// </summary>
        private static void GetReferanceAssemblies(Assembly assembly, List<Assembly> list)
        {
            foreach (var a in assembly.GetReferencedAssemblies())
            {
                // A reference that fails to load is skipped, together with everything reachable
                // only through it.
                try
                {
                    var item = Assembly.Load(a);
                    if (!list.Contains(item))
                    {
                        list.Add(item);
                        GetReferanceAssemblies(item, list);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 添加服务
        /// </summary>
        /// <param name="services"></param>
        /// <returns></returns>
        public static bool AddServices(this IContainerRegistry services)
        {
            // Scans only this assembly, not the calling application.
            Assembly.GetExecutingAssembly().GetTypes().Where(x => x.IsDefined(typeof(ServiceOrmAttribute))).ToList().ForEach(i =>
            {
                foreach (Type item in i.GetInterfaces())
                {
                    // Prism Register is transient; a type implementing two interfaces is
                    // registered under both.
                    services.Register(item, i);
                }
            });
            return true;
        }
    }
}
