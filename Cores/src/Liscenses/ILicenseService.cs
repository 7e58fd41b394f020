namespace Cores.Liscenses
{
    /// <summary>
    /// 注册授权服务
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// 校验已保存的注册码：是否为本机有效的授权，及授权到期日期
        /// </summary>
        (bool IsValidProject, DateTime? Date) ValidateRegisterInfo();

        /// <summary>
        /// 注册：注册码不属于本机或无效时抛出异常，不保存
        /// </summary>
        void RegisterKeyInfo(string key);
    }
}
