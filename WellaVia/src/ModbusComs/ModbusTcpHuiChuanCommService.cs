/*
 * Reuses the ModbusTcp service unchanged except for its byte transform, which the constructor
 * replaces after the base constructor has set its own.
 */
using WellaVia.Cores;
using WellaVia.ModbusComs.ModbusUtil;
using WellaVia.Utilities.Attributes;

namespace WellaVia.ModbusComs
{
    /// <summary>
    /// 汇川的modbus
    /// </summary>
    [ProtocolType(Utilities.ComTypes.ProtocolType.HuiChuanModbusTcp)]
    public class ModbusTcpHuiChuanCommService : ModbusTcpCommService
    {
        public ModbusTcpHuiChuanCommService():base()
        {
            _byteTransform = new ModbusHuiChuanByteTransformBase();
        }
    }
}
