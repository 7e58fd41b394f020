/*
 * Prism module that wires up the SqlSugar client and repositories, then resolves the client at
 * startup.
 */
using Prirelin.Net.Repositories.Consts;
using Prism.Ioc;

namespace Prirelin.Net.Repositories
{
    [Prism.Modularity.Module(ModuleName = "ApplicationRepositoryModule")]
    public class PrirelinNetRepositoriesModule : Prism.Modularity.IModule
    {


        /// <summary>
        /// Resolving the singleton runs its factory, so tables are created or migrated at startup
        /// rather than on first use.
        /// </summary>
        public void OnInitialized(Prism.Ioc.IContainerProvider containerProvider)
        {
            //扫描工程中所有数据库表
            containerProvider.Resolve<SqlSugar.ISqlSugarClient>();
        }

        public void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
        {
            //添加ORM
           RepositortExts.AddSqlSugarClient(containerRegistry);
        }
    }
}
