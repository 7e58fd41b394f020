/*
 * Holds attribute data only. Each constructor stores a lifetime and a list of service types, and
 * AutoIntilize is a flag the caller sets.
 */
namespace Cores.Ioc
{
    /// <summary>
    /// 标记由 RegisterAssembly 注册的服务：按列出的服务类型（未列出时为自身）和生命周期注册；
    /// AutoIntilize 的服务由 InitilizaAssembly 在模块初始化时创建一次。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExportedServiceAttribute : Attribute
    {
        /// <summary>
        /// Chains to the two-argument constructor with Singleton, so
        /// [ExportedService(typeof(IFoo))] gives a Singleton registration.
        /// </summary>
        public ExportedServiceAttribute(params Type[] serviceTypes) : this(Lifetime.Singleton, serviceTypes)
        {
        }

        public ExportedServiceAttribute(Lifetime lifetime, params Type[] serviceTypes)
        {
            Lifetime = lifetime;
            ServiceTypes = serviceTypes;
        }

        public Lifetime Lifetime { get; }

        public Type[] ServiceTypes { get; }

        /// <summary>
        /// 模块初始化时自动创建
        /// </summary>
        public bool AutoIntilize { get; set; }
    }
}
