/*
 * Derives a device identifier by combining the machine name, motherboard serial, processor id and
 * system drive serial, appending "@" and a caller seed, and MD5-hashing the UTF-8 text. The same
 * hardware values and seed always give the same 32-character lowercase hex string.
 */
using System.Security.Cryptography;
using System.Text;
using DeviceId;

namespace Common.Helpers
{
    public class DeviceHelper
    {
        public static string GetDeviceId(string seed = "")
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                string deviceIdBase = new DeviceIdBuilder()
                        .AddMachineName()
                        .AddMotherboardSerialNumber()
                        .AddProcessorId()
                        .AddSystemDriveSerialNumber()
                        .ToString();

                // A different seed yields an unrelated hash, so one machine can produce several
                // independent ids.
                string content = string.Format("{0}@{1}", deviceIdBase, seed);

                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(content));

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public static string GetDeviceToken()
        {
            return string.Empty;
        }
    }
}
