using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace AppUow.Helpers
{
    /// <summary>
    /// The licence check's two halves: this machine's signature, and the decryption of a licence
    /// value with it. A licence value is issued for one machine; it decrypts to the signature with
    /// the licensed user count put in after its first 12 characters.
    /// </summary>
    public static class ComputerSignature
    {
        /// <summary>
        /// 32 upper-case hex characters: SHA-256 of the machine name and the lowest hardware
        /// address of its network interfaces, so it stays the same across restarts.
        /// </summary>
        public static string Value()
        {
            var hardwareAddress = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(a => a.Length > 0 && a.Any(c => c != '0'))
                .OrderBy(a => a, StringComparer.Ordinal)
                .FirstOrDefault() ?? "";

            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant() + "|" + hardwareAddress));
                return string.Concat(hash.Take(16).Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// Decrypts a licence value: Base64 of a 16-byte IV followed by AES-256-CBC ciphertext,
        /// keyed with the SHA-256 of <paramref name="key"/>. Throws when the value was not
        /// encrypted with that key.
        /// </summary>
        public static string Decrypt(string cipher, string key)
        {
            var data = Convert.FromBase64String(cipher);
            if (data.Length < 32)
                throw new CryptographicException("The licence value is too short.");

            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.IV = data.Take(16).ToArray();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var decryptor = aes.CreateDecryptor())
                using (var stream = new CryptoStream(new MemoryStream(data, 16, data.Length - 16), decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
