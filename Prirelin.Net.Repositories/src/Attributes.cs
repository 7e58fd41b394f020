using System;

namespace Prirelin.Net.Repositories
{
    /// <summary>
    /// orm标记
    /// </summary>
      public class EntityOrmAttribute : Attribute{ }

    /// <summary>
    /// 服务标记
    /// </summary>
    public class ServiceOrmAttribute : Attribute{ }

    /// <summary>
    /// 不需要添加数据权限
    /// 用在主表   查询上级赋值
    /// </summary>
    public class EntityAdminAttribute : Attribute
    {
    }
}
