namespace Cores.Ioc
{
    /// <summary>
    /// 服务生命周期
    /// </summary>
    public enum Lifetime
    {
        Transient,
        Singleton,
        Scoped
    }
}
