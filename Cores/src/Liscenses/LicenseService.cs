/*
 * Validates license keys offline. Check verifies the payload's RSA SHA-256 PKCS#1 signature
 * against the embedded public key. It returns the expiry date only when the signature verifies and
 * the machine field equals this computer's code. ValidateRegisterInfo reads the saved key from
 * KeyFile, and RegisterKeyInfo checks a key before writing it there.
 */
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Cores.Liscenses
{
    /// <summary>
    /// 注册码为 "机器码|到期日期(yyyy-MM-dd)" 的 Base64 与其 RSA 签名的 Base64，以 "." 相连；
    /// 只有签发方的私钥能生成，程序内只有公钥。
    /// </summary>
    public class LicenseService : ILicenseService
    {
        private const string PublicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAtp9j90mCuR6O4fku7vmrS5PwgND2ADkk8Hg/6OzxWvsGtqjZTCeuz8SGV26gc0V2Czft4f+cRGvqq+vL/Ep5OFEgrCa86hrqZ1qWxh239M8SRQjrDCmp3JUy7Wqyo+txNP6LF4ovHUwl+v4oBTLXzy5c9OrrMcbvK0NmYefggiDgo6iS1heZ0d2y4pd54JhHUTSE0a+KhWrjVsX2Y5DTI7IjpgQqz/vDKbMw/NVFKxrTCLaQHN0A5ZIYeRvIoxh2qBgFPNBbOxh7J3NAVtmGdXsqnkNZ5hrH1/D+h6e9X5+g5OF1KcUvCJWFGIEojAYju8cd4Z3r7cFv5bwgMsZQ+QIDAQAB";

        /// <summary>
        /// 注册码保存的文件
        /// </summary>
        public string KeyFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "licence.key");

        public (bool IsValidProject, DateTime? Date) ValidateRegisterInfo()
        {
            if (!File.Exists(KeyFile))
                return (false, null);
            var date = Check(File.ReadAllText(KeyFile).Trim());
            // A key expiring today still passes, because only dates before DateTime.Today fail. An
            // expired key still reports its date alongside false.
            return date is null || date.Value < DateTime.Today ? (false, date) : (true, date);
        }

        public void RegisterKeyInfo(string key)
        {
            var date = Check(key?.Trim());
            // Nothing is written unless the key passes both checks, so a rejected key leaves any
            // saved key untouched.
            if (date is null)
                throw new Exception("注册码与本机机器码不符或无效");
            if (date.Value < DateTime.Today)
                throw new Exception("注册码已过期");
            File.WriteAllText(KeyFile, key.Trim());
        }

        /// <summary>
        /// The expiry date of a key signed for this machine, or null.
        /// </summary>
        private static DateTime? Check(string? key)
        {
            var parts = key?.Split('.') ?? Array.Empty<string>();
            // A null key, one without '.', and one with more than one '.' are all rejected before
            // any decoding.
            if (parts.Length != 2)
                return null;
            try
            {
                var payload = Convert.FromBase64String(parts[0]);
                using var rsa = RSA.Create();
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey), out _);
                if (!rsa.VerifyData(payload, Convert.FromBase64String(parts[1]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    return null;
                var fields = Encoding.UTF8.GetString(payload).Split('|');
                if (fields.Length != 2 || fields[0] != LicenceHelper.GetComputerInfoStr())
                    return null;
                return DateTime.ParseExact(fields[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                // Bad Base64 and an unparsable date both raise FormatException and become null.
                // Other exceptions are not caught here.
                return null;
            }
        }
    }
}
