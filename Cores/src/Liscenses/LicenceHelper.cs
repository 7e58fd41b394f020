/*
 * Builds a machine code with SHA-256 over the machine name, processor count, OS version string and
 * one adapter's physical address. The first 20 hex digits are returned as five dash-separated
 * groups of four.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Cores.Liscenses
{
    public static class LicenceHelper
    {
        /// <summary>
        /// 本机机器码：由计算机名、处理器数、系统版本和首个网卡地址得出。
        /// </summary>
        public static string GetComputerInfoStr()
        {
            // Sorting picks the lowest non-empty, non-loopback address, so the order in which
            // adapters are listed does not change the result.
            var mac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(a => a.Length > 0)
                .OrderBy(a => a)
                .FirstOrDefault() ?? string.Empty;
            var info = $"{Environment.MachineName}|{Environment.ProcessorCount}|{Environment.OSVersion.VersionString}|{mac}";
            var hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(info)));
            return string.Join("-", Enumerable.Range(0, 5).Select(i => hex.Substring(i * 4, 4)));
        }
    }
}
