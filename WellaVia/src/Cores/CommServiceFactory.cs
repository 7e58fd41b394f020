/*
 * Creates communication services by protocol, either from the enum value or from a member's name
 * or description text. The enum overload scans this assembly for a concrete ICommService whose own
 * ProtocolTypeAttribute matches, then creates an instance of it. The string overload maps the text
 * to an enum member and delegates to the enum overload. Failures come back as failed results.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;

namespace WellaVia.Cores
{
    /// <summary>
    /// 按协议创建通讯服务：找带有对应[ProtocolType]且实现ICommService的类
    /// </summary>
    public static class CommServiceFactory
    {
        public static PrirelinResult<ICommService> CreateService(ProtocolType? protocolType)
        {
            if (protocolType == null)
            {
                return PrirelinResult.CreateFailedResult<ICommService>("未指定通讯协议");
            }
            // Attributes inherited from a base class are not considered. When several types match,
            // the first one returned by GetTypes is used.
            var type = typeof(CommServiceFactory).Assembly.GetTypes()
                .FirstOrDefault(m => !m.IsAbstract && typeof(ICommService).IsAssignableFrom(m)
                    && m.GetCustomAttribute<ProtocolTypeAttribute>(false)?.ProtoclType == protocolType);
            if (type == null)
            {
                return PrirelinResult.CreateFailedResult<ICommService>($"没有协议为{protocolType}的通讯服务");
            }
            // Activator.CreateInstance needs a public parameterless constructor on the type found.
            return PrirelinResult.CreateSuccessResult((ICommService)Activator.CreateInstance(type));
        }

        /// <summary>
        /// 按协议的名称或Description创建通讯服务
        /// </summary>
        public static PrirelinResult<ICommService> CreateService(string protocolType)
        {
            // Names match case-insensitively after trimming, while descriptions match only on the
            // exact text.
            var field = typeof(ProtocolType).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => string.Equals(m.Name, protocolType?.Trim(), StringComparison.OrdinalIgnoreCase)
                    || m.GetCustomAttribute<DescriptionAttribute>()?.Description == protocolType);
            if (field == null)
            {
                return PrirelinResult.CreateFailedResult<ICommService>($"未知的通讯协议:{protocolType}");
            }
            return CreateService((ProtocolType)field.GetValue(null));
        }
    }
}
