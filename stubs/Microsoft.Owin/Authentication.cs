// Stand-in for Microsoft.Owin (Katana): authentication properties and the per-request authentication manager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Claims;
using System.Security.Principal;

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        private const string IssuedUtcKey = ".issued";
        private const string ExpiresUtcKey = ".expires";
        private const string RefreshKey = ".refresh";
        private const string PersistentKey = ".persistent";
        private const string RedirectUriKey = ".redirect";

        public AuthenticationProperties() : this(null) { }

        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }

        public IDictionary<string, string> Dictionary { get; }

        public bool IsPersistent
        {
            get => Dictionary.ContainsKey(PersistentKey);
            set { if (value) Dictionary[PersistentKey] = ""; else Dictionary.Remove(PersistentKey); }
        }

        public string RedirectUri
        {
            get => Dictionary.TryGetValue(RedirectUriKey, out var v) ? v : null;
            set { if (value != null) Dictionary[RedirectUriKey] = value; else Dictionary.Remove(RedirectUriKey); }
        }

        public DateTimeOffset? IssuedUtc { get => GetDate(IssuedUtcKey); set => SetDate(IssuedUtcKey, value); }
        public DateTimeOffset? ExpiresUtc { get => GetDate(ExpiresUtcKey); set => SetDate(ExpiresUtcKey, value); }

        public bool? AllowRefresh
        {
            get => Dictionary.TryGetValue(RefreshKey, out var v) && bool.TryParse(v, out var b) ? b : (bool?)null;
            set { if (value.HasValue) Dictionary[RefreshKey] = value.Value.ToString(); else Dictionary.Remove(RefreshKey); }
        }

        private DateTimeOffset? GetDate(string key) =>
            Dictionary.TryGetValue(key, out var v) && DateTimeOffset.TryParseExact(v, "r", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d) ? d : (DateTimeOffset?)null;

        private void SetDate(string key, DateTimeOffset? value)
        {
            if (value.HasValue) Dictionary[key] = value.Value.ToString("r", CultureInfo.InvariantCulture);
            else Dictionary.Remove(key);
        }
    }

    /// <summary>
    /// Katana's authentication manager also authenticates, challenges, signs in and signs out, but
    /// this stub's interface offers only the current user.
    /// </summary>
    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; set; }
    }

    public class AuthenticationManager : IAuthenticationManager
    {
        private readonly IOwinContext _context;

        public AuthenticationManager(IOwinContext context) { _context = context; }

        public ClaimsPrincipal User
        {
            get => _context.Request.User as ClaimsPrincipal ?? (_context.Request.User != null ? new ClaimsPrincipal(_context.Request.User) : null);
            set => _context.Request.User = value;
        }
    }
}
