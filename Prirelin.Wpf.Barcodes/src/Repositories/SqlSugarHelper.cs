/*
 * Static SqlSugar client for a second SQLite database, built once in the type initializer. Its
 * hooks stamp CreateTime and EditTime on inserts and EditTime on updates, and print each SQL text
 * to the console. MigrationDb loads an assembly from a file path and creates tables for its marked
 * types.
 */
using Prirelin.Net.Repositories;
using SqlSugar;
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace Prirelin.Wpf.Barcodes.Repositories
{
    /// <summary>
    /// Needs a connection string named sqlite in the app config; without one, the type initializer
    /// throws on first use of this class.
    /// </summary>
    public static class SqlSugarHelper
    {
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public static string SqlConnectionString = ConfigurationManager.ConnectionStrings["sqlite"].ConnectionString;

        /// <summary>
        /// The relative path resolves against the working directory, so the file used depends on
        /// where the process starts.
        /// </summary>
        public static ISqlSugarClient Db = new SqlSugarScope(new ConnectionConfig()
        {
            ConnectionString = @".eap\cache\GoMes.sqlite",
            InitKeyType = InitKeyType.Attribute,
            DbType = DbType.Sqlite,
            IsAutoCloseConnection = true,
        },
            db =>
            {
                //请使用Lambda方式订阅事件

                //单例参数配置，所有上下文生效
                db.Aop.DataExecuting = (sender, entityInfo) =>
                {
                    Console.WriteLine("data");
                    // DataExecuting fires once per property, so each branch matches a single
                    // column name.
                    if (entityInfo.OperationType == DataFilterType.InsertByObject)
                    {
                        if (entityInfo.PropertyName == "CreateTime")
                        {
                            // Formatting and reparsing drops fractions of a second: 12:30:45.678
                            // is stored as 12:30:45.
                            entityInfo.SetValue(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

                        }
                        if (entityInfo.PropertyName == "EditTime")
                        {
                            entityInfo.SetValue(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }
                    }
                    // Updates refresh only EditTime; CreateTime keeps its inserted value.
                    if (entityInfo.OperationType == DataFilterType.UpdateByObject)
                    {
                        if (entityInfo.PropertyName == "EditTime")
                        {
                            entityInfo.SetValue(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }
                    }
                };

                //单例参数配置，所有上下文生效
                db.Aop.OnLogExecuting = (sql, pars) =>
                {
                    Console.WriteLine(sql);
                };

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


        /// <summary>
        /// Exceptions from LoadFrom, GetTypes or InitTables propagate; success is returned only
        /// after all tables are initialized.
        /// </summary>
        public static ApiResult MigrationDb(string entityLinFullOath)
        {
            var assembly = Assembly.LoadFrom(entityLinFullOath);

            //定义一个对象的数组
            var entityArry = assembly.GetTypes()
                .Where(p => p.IsDefined(typeof(EntityOrmAttribute))).ToArray();

            Db.CodeFirst.SetStringDefaultLength(191).InitTables(entityArry);
            return ResultHelper.Success("初始化成功");
        }
    }
}
