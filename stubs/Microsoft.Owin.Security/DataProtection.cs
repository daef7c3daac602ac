// Stand-in for Microsoft.Owin.Security.DataProtection (Katana). The real DpapiDataProtectionProvider uses Windows DPAPI;
// here a protector encrypts with AES-256-CBC and signs with HMAC-SHA256, its keys derived from the machine key of
// Web.config (<machineKey decryptionKey=... validationKey=...>), or from a random key kept for the process when none is set.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Configuration;
using Owin;

namespace Microsoft.Owin.Security.DataProtection
{
    public interface IDataProtector
    {
        byte[] Protect(byte[] userData);
        byte[] Unprotect(byte[] protectedData);
    }

    public interface IDataProtectionProvider
    {
        IDataProtector Create(params string[] purposes);
    }

    public class DpapiDataProtectionProvider : IDataProtectionProvider
    {
        private readonly string _appName;

        public DpapiDataProtectionProvider() : this(AppDomain.CurrentDomain.FriendlyName) { }
        public DpapiDataProtectionProvider(string appName) { _appName = appName ?? ""; }

        public IDataProtector Create(params string[] purposes)
        {
            return new AesHmacDataProtector(MachineKeyMaterial.Value, new[] { _appName }.Concat(purposes ?? new string[0]));
        }
    }

    internal static class MachineKeyMaterial
    {
        private static byte[] _value;

        public static byte[] Value
        {
            get
            {
                if (_value != null) return _value;
                byte[] key = null;
                try
                {
                    var section = ConfigurationManager.GetSection("system.web/machineKey") as MachineKeySection;
                    string hex = (section?.DecryptionKey ?? "") + (section?.ValidationKey ?? "");
                    hex = new string(hex.Where(Uri.IsHexDigit).ToArray());
                    if (hex.Length >= 32)
                        key = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                }
                catch (ConfigurationException) { }
                if (key == null)
                {
                    key = new byte[32];
                    using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(key);
                }
                return _value = key;
            }
        }
    }

    internal sealed class AesHmacDataProtector : IDataProtector
    {
        private readonly byte[] _encryptionKey;
        private readonly byte[] _signingKey;

        public AesHmacDataProtector(byte[] masterKey, IEnumerable<string> purposes)
        {
            string label = string.Join("\0", purposes);
            using (var hmac = new HMACSHA256(masterKey))
            {
                _encryptionKey = hmac.ComputeHash(Encoding.UTF8.GetBytes("enc\0" + label));
                _signingKey = hmac.ComputeHash(Encoding.UTF8.GetBytes("mac\0" + label));
            }
        }

        public byte[] Protect(byte[] userData)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _encryptionKey;
                aes.GenerateIV();
                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor()) cipher = encryptor.TransformFinalBlock(userData, 0, userData.Length);
                byte[] body = aes.IV.Concat(cipher).ToArray();
                using (var hmac = new HMACSHA256(_signingKey)) return body.Concat(hmac.ComputeHash(body)).ToArray();
            }
        }

        public byte[] Unprotect(byte[] protectedData)
        {
            if (protectedData == null || protectedData.Length < 16 + 16 + 32) throw new CryptographicException("The data is not protected by this protector.");
            int bodyLength = protectedData.Length - 32;
            byte[] expected;
            using (var hmac = new HMACSHA256(_signingKey)) expected = hmac.ComputeHash(protectedData, 0, bodyLength);
            int diff = 0;
            for (int i = 0; i < 32; i++) diff |= expected[i] ^ protectedData[bodyLength + i];
            if (diff != 0) throw new CryptographicException("The signature of the protected data is invalid.");
            using (var aes = Aes.Create())
            {
                aes.Key = _encryptionKey;
                aes.IV = protectedData.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor()) return decryptor.TransformFinalBlock(protectedData, 16, bodyLength - 16);
            }
        }
    }
}

namespace Owin
{
    using Microsoft.Owin.Security.DataProtection;

    public static class AppBuilderExtensions
    {
        private const string ProviderKey = "security.DataProtectionProvider";

        public static void SetDataProtectionProvider(this IAppBuilder app, IDataProtectionProvider dataProtectionProvider) => app.Properties[ProviderKey] = dataProtectionProvider;

        public static IDataProtectionProvider GetDataProtectionProvider(this IAppBuilder app) =>
            app.Properties.TryGetValue(ProviderKey, out var p) ? p as IDataProtectionProvider : null;

        /// <summary>
        /// When no provider is set, this stub names the fallback protector with the fixed app name
        /// "Owin", while Katana's fallback takes the name from the host.AppName property.
        /// </summary>
        public static IDataProtector CreateDataProtector(this IAppBuilder app, params string[] purposes) =>
            (app.GetDataProtectionProvider() ?? new DpapiDataProtectionProvider("Owin")).Create(purposes);
    }
}
