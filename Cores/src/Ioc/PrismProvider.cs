/*
 * Holds app-wide services in static members. When the container builds an instance, its
 * constructor copies the arguments into static properties and loads the referenced assembly list,
 * so these statics stay null until that happens. The database client is resolved lazily from the
 * stored container and then cached. The remaining members are plain static settings that the rest
 * of the program reads and writes.
 */
using System.Reflection;
using System.Windows.Threading;
using Cores.Extensions;
using Cores.Languages;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using SqlSugar;

namespace Cores.Ioc
{
    /// <summary>
    /// 全局服务入口：由容器创建一次，构造时把容器中的服务放入静态成员。
    /// </summary>
    public class PrismProvider
    {
        private static IContainerProvider _container;
        private static ISqlSugarClient _db;

        public PrismProvider(IContainerProvider container, IEventAggregator eventAggregator, IRegionManager regionManager,
            IDialogService dialogService, ILanguageManager languageManager)
        {
            _container = container;
            EventAggregator = eventAggregator;
            RegionManager = regionManager;
            DialogService = dialogService;
            LanguageManager = languageManager;
            // Reloaded each time an instance is constructed, so a second instance would replace
            // the list.
            Assemblies = AssExtensions.GetReferanceAssemblies();
        }

        public static IEventAggregator EventAggregator { get; private set; }

        public static IRegionManager RegionManager { get; private set; }

        public static IDialogService DialogService { get; private set; }

        public static ILanguageManager LanguageManager { get; private set; }

        /// <summary>
        /// The database client is registered by the repository module after the start, so it is resolved on first use.
        /// </summary>
        public static ISqlSugarClient DB => _db ??= _container.Resolve<ISqlSugarClient>();

        /// <summary>
        /// Reads Application.Current on every access and throws NullReferenceException when there
        /// is no current WPF application.
        /// </summary>
        public static Dispatcher Dispatcher => System.Windows.Application.Current.Dispatcher;

        public static List<Assembly> Assemblies { get; private set; }

        /// <summary>
        /// 1 为第一个品牌
        /// </summary>
        public static int ProjectType { get; set; } = 1;

        /// <summary>
        /// Computed from EapConfig on every read rather than stored.
        /// </summary>
        public static string ProjectName => EapConfig.ProjectName;

        public static string ProjectPassword { get; set; }

        public static bool ManulTriggerFlow { get; set; }

        public static bool PrcressFlag { get; set; }

        public static string ProjectCountRecordViewName { get; set; }
    }
}
