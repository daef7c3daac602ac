// Stand-in for Microsoft.Owin.Security (Katana): the ticket, its serializer and its protected text form.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Claims;
using Microsoft.Owin.Security.DataProtection;

namespace Microsoft.Owin.Security
{
    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties ?? new AuthenticationProperties();
        }

        public ClaimsIdentity Identity { get; private set; }
        public AuthenticationProperties Properties { get; private set; }
    }

    public interface ISecureDataFormat<TData>
    {
        string Protect(TData data);
        TData Unprotect(string protectedText);
    }

    public enum AuthenticationMode { Active, Passive }

    public abstract class AuthenticationOptions
    {
        protected AuthenticationOptions(string authenticationType)
        {
            AuthenticationType = authenticationType;
            AuthenticationMode = AuthenticationMode.Active;
        }

        public string AuthenticationType { get; set; }
        public AuthenticationMode AuthenticationMode { get; set; }
    }
}

namespace Microsoft.Owin.Security.DataHandler.Serializer
{
    /// <summary>Writes a ticket (identity with its claims, and properties) as gzip-compressed binary.</summary>
    public class TicketSerializer
    {
        private const int FormatVersion = 3;

        public virtual byte[] Serialize(AuthenticationTicket model)
        {
            using (var memory = new MemoryStream())
            {
                using (var gzip = new GZipStream(memory, CompressionLevel.Optimal, true))
                using (var writer = new BinaryWriter(gzip))
                {
                    writer.Write(FormatVersion);
                    var identity = model.Identity;
                    writer.Write(identity.AuthenticationType ?? "");
                    writer.Write(identity.NameClaimType);
                    writer.Write(identity.RoleClaimType);
                    writer.Write(identity.Claims is ICollection<Claim> c ? c.Count : new List<Claim>(identity.Claims).Count);
                    foreach (var claim in identity.Claims)
                    {
                        writer.Write(claim.Type);
                        writer.Write(claim.Value);
                        writer.Write(claim.ValueType);
                        writer.Write(claim.Issuer);
                    }
                    writer.Write(model.Properties.Dictionary.Count);
                    foreach (var property in model.Properties.Dictionary)
                    {
                        writer.Write(property.Key);
                        writer.Write(property.Value ?? "");
                    }
                }
                return memory.ToArray();
            }
        }

        public virtual AuthenticationTicket Deserialize(byte[] data)
        {
            using (var memory = new MemoryStream(data))
            using (var gzip = new GZipStream(memory, CompressionMode.Decompress))
            using (var reader = new BinaryReader(gzip))
            {
                if (reader.ReadInt32() != FormatVersion) return null;
                string authenticationType = reader.ReadString();
                string nameType = reader.ReadString();
                string roleType = reader.ReadString();
                int count = reader.ReadInt32();
                var claims = new List<Claim>(count);
                for (int i = 0; i < count; i++)
                {
                    string type = reader.ReadString(), value = reader.ReadString(), valueType = reader.ReadString(), issuer = reader.ReadString();
                    claims.Add(new Claim(type, value, valueType, issuer));
                }
                var identity = new ClaimsIdentity(claims, authenticationType.Length == 0 ? null : authenticationType, nameType, roleType);
                int propertyCount = reader.ReadInt32();
                var properties = new Dictionary<string, string>(StringComparer.Ordinal);
                for (int i = 0; i < propertyCount; i++) properties[reader.ReadString()] = reader.ReadString();
                return new AuthenticationTicket(identity, new AuthenticationProperties(properties));
            }
        }
    }
}

namespace Microsoft.Owin.Security.DataHandler
{
    using Microsoft.Owin.Security.DataHandler.Serializer;

    /// <summary>Ticket to text: serialize, protect with the data protector, base64url.</summary>
    public class TicketDataFormat : ISecureDataFormat<AuthenticationTicket>
    {
        private readonly IDataProtector _protector;
        private readonly TicketSerializer _serializer = new TicketSerializer();

        public TicketDataFormat(IDataProtector protector) { _protector = protector; }

        public string Protect(AuthenticationTicket data)
        {
            var bytes = _protector.Protect(_serializer.Serialize(data));
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public AuthenticationTicket Unprotect(string protectedText)
        {
            // Only the four exception types caught below give null here, and any other exception
            // propagates to the caller. Katana's format returns null on any exception while
            // unprotecting.
            try
            {
                if (string.IsNullOrEmpty(protectedText)) return null;
                string s = protectedText.Replace('-', '+').Replace('_', '/');
                s += new string('=', (4 - s.Length % 4) % 4);
                var bytes = _protector.Unprotect(Convert.FromBase64String(s));
                return bytes == null ? null : _serializer.Deserialize(bytes);
            }
            catch (FormatException) { return null; }
            catch (InvalidDataException) { return null; }
            catch (System.Security.Cryptography.CryptographicException) { return null; }
            catch (EndOfStreamException) { return null; }
        }
    }
}
