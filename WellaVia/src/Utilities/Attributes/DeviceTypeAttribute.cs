/*
 * Tags an enum or class with a DeviceType, at most once per target. PlcDevice uses it to mark its
 * whole enum as PLCs.
 */
using System;
using WellaVia.Utilities.ComTypes;

namespace WellaVia.Utilities.Attributes
{
    /// <summary>
    /// 标记设备目录的设备类型
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum, AllowMultiple = false)]
    public class DeviceTypeAttribute : Attribute
    {
        public DeviceType DeviceType { get; }

        public DeviceTypeAttribute(DeviceType deviceType)
        {
            DeviceType = deviceType;
        }
    }
}
