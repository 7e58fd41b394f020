/*
 * Splits a "register.bit" address into two integers. It accepts the address only with exactly one
 * dot, two numeric parts and a bit from 0 to 15: "12.15" gives 12 and 15, while "12", "12.16" or
 * null give false.
 */
namespace WellaVia.ModbusComs.ModbusUtil
{
    public static class ModbusExtensions
    {
        /// <summary>
        /// 解析"寄存器.位"地址，例如"12.15"得到寄存器12的第15位；没有位时返回false
        /// </summary>
        public static bool TryParseBitIndex(string address, out int origAddress, out int bitIndex)
        {
            origAddress = 0;
            bitIndex = 0;
            var parts = address?.Trim().Split('.');
            // On false the out values may still hold what was parsed; for example, "12.16" leaves
            // 12 and 16 in them.
            return parts != null && parts.Length == 2
                && int.TryParse(parts[0], out origAddress) && int.TryParse(parts[1], out bitIndex)
                && bitIndex >= 0 && bitIndex < 16;
        }
    }
}
