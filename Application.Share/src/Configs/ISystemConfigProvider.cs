namespace Application.Share.Configs
{
    /// <summary>
    /// 系统配置提供者
    /// </summary>
    public interface ISystemConfigProvider
    {
    }
}
