/*
 * Wires the database layer into the Prism container. ISqlSugarClient becomes a singleton whose
 * factory opens a SQLite file under the user profile, creating the file on first run, then
 * migrates the marked entity types before returning the client. IRepository<> maps to
 * SqlSugarRepository<> per scope. AddServices scans this assembly's types plus LineStateService
 * for ServiceOrm-marked classes and registers each one, transiently, under every interface it
 * implements. Migration therefore runs when the client is first resolved, not when
 * AddSqlSugarClient is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Application.FlowLine.Services;
using Prirelin.Net.Entities.Systems;
using Prirelin.Net.Repositories;
using Microsoft.Extensions.Configuration;
using SqlSugar;
using Prism.Ioc;

namespace Prirelin.Wpf.Barcodes.Extensions
{
    /// <summary>
    /// 仓储的扩展类
    /// </summary>
    public static class RepositortExts
    {
        /// <summary>
        /// 添加数据库连接
        /// </summary>
        /// <param name="services"></param>
        /// <returns></returns>
        public static IContainerRegistry AddSqlSugarClient(this IContainerRegistry services)
        {
            //注册ISqlSugarClient 的单例
            services.RegisterSingleton<ISqlSugarClient>(r =>
            {
                // IConfigurationRoot must already be registered, or resolving ISqlSugarClient
                // fails here.
                var configuration = r.Resolve<IConfigurationRoot>();

                // The database ends up at <user profile>\.galvevex\db\galvevex.grading.sqlite.
                var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string folder = Path.Combine(profile, ".galvevex\\db");
                string file = Path.Combine(folder, "galvevex.grading.sqlite");
                bool IsCreateDb = false;
                // Only on first run: CreateDirectory does nothing if the folder exists, and the
                // stream from File.Create is disposed so its handle does not block SQLite from
                // opening the file. IsCreateDb then makes MigrationDb call CreateDatabase.
                if (!System.IO.File.Exists(file))
                {
                    System.IO.Directory.CreateDirectory(folder);
                    System.IO.File.Create(file).Dispose();
                    IsCreateDb = true;
                }

                // SqlSugarScope is shared by every consumer of the singleton, and
                // IsAutoCloseConnection closes the connection after each operation. The Sqlite
                // code-first settings let InitTables apply column default values and descriptions,
                // and drop columns.
                SqlSugarScope sqlSugar = new SqlSugarScope(new ConnectionConfig()
                {
                    DbType = DbType.Sqlite,
                    ConnectionString = "Data Source=" + file,
                    IsAutoCloseConnection = true,
                    MoreSettings = new ConnMoreSettings()
                    {
                        IsAutoRemoveDataCache = true,
                        SqliteCodeFirstEnableDefaultValue = true,
                        SqliteCodeFirstEnableDescription = true,
                        SqliteCodeFirstEnableDropColumn = true
                    },
                },
                db =>
                {
                    //单例参数配置，所有上下文生效
                    db.Aop.OnLogExecuting = (sql, pars) =>
                    {
                    };

                    // Snowflake ids for new rows (a second insert with Id 0 would clash), CreateTime and EditTime.
                    db.Aop.DataExecuting = Prirelin.Net.Repositories.RepositortExts.DataExecuting;

                    db.Aop.OnDiffLogEvent = it =>//SQL执行完事件
                    {
                        var beforeData = it.BeforeData;
                        var afterData = it.AfterData;
                        var sql = it.Sql;
                        var parameter = it.Parameters;
                        var data = it.BusinessData;//业务数据
                        var time = it.Time;//sql执行时间
                        var diffType = it.DiffType;
                    };

                });
                //初始化数据库的配置
                var dbConfigStr = configuration.GetSection("dbconfig:initTables").Value;
                //执行数据库迁移
                MigrationDb(sqlSugar, IsCreateDb);
                // The client is returned only after migration, so every consumer sees the tables
                // already created.
                return sqlSugar;
            });

            //注册泛型服务
            services.RegisterScoped(typeof(IRepository<>), typeof(SqlSugarRepository<>));

            //添加服务扩展类
            services.AddServices();


            // Returns the same registry so calls can be chained.
            return services;
        }


        /// <summary>
        /// 执行数据库迁移
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="createFirst">执行迁移之前先创建数据库</param>
        /// <returns></returns>
        public static bool MigrationDb(this ISqlSugarClient db, bool createFirst = false)
        {
            // Any failure is rethrown as a plain Exception that carries only the original message.
            try
            {
                //是否要创建数据库
                if (createFirst)
                {
                    // On a freshly created file the database is set up before the tables.
                    db.DbMaintenance.CreateDatabase();
                }

                //定义一个对象的数组
                // The line state table, shared with the grading program, has its entity in Prirelin.Net.Entities.
                var entityTypeArry = Assembly.GetExecutingAssembly().GetTypes().Append(typeof(LineState))
                    .Where(p => p.IsDefined(typeof(EntityOrmAttribute))).ToArray();

                //设置数据的默认字符串默认长度
                db.CodeFirst.SetStringDefaultLength(191).InitTables(entityTypeArry);
                // Only reached on success; failures throw, so the method never returns false.
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// 添加服务扩展类
        /// </summary>
        /// <param name="services"></param>
        /// <returns></returns>
        public static bool AddServices(this IContainerRegistry services)
        {
            //1，先找服务类型，这就是类型数组
            IEnumerable<Type> serviceTypes = Assembly.GetExecutingAssembly().GetTypes().Append(typeof(LineStateService))
                .Where(x => x.IsDefined(typeof(ServiceOrmAttribute)));

            //2，遍历服务类型
            foreach (var impltype in serviceTypes)
            {
                //3，遍历这个实现类型的接口类型
                foreach (var interfaceType in impltype.GetInterfaces())
                {
                    //把接口和实现都注册到DI容器里
                    services.Register(interfaceType, impltype);
                }
            }
            // Always returns true.
            return true;
        }

    }
}
