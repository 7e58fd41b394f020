/*
 * Carries a ProtocolType on a class or field, once per target and not inherited by subclasses. The
 * members of PlcDevice use it, and readers get the value from ProtoclType.
 */
using System;
using WellaVia.Utilities.ComTypes;

namespace WellaVia.Utilities.Attributes
{
    /// <summary>
    /// 标记通讯服务类或设备目录字段所用的协议
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class ProtocolTypeAttribute : Attribute
    {
        public ProtocolType ProtoclType { get; }

        public ProtocolTypeAttribute(ProtocolType protocolType)
        {
            ProtoclType = protocolType;
        }
    }
}
