// Stand-in for Microsoft.AspNet.Identity.Owin: one manager per OWIN request (CreatePerOwinContext / GetUserManager)
// and user tokens protected by a data protector (DataProtectorTokenProvider).
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security.DataProtection;

namespace Microsoft.AspNet.Identity.Owin
{
    public class IdentityFactoryOptions<T> where T : IDisposable
    {
        public IDataProtectionProvider DataProtectionProvider { get; set; }
        public IdentityFactoryProvider<T> Provider { get; set; }
    }

    public class IdentityFactoryProvider<T> where T : IDisposable
    {
        public Func<IdentityFactoryOptions<T>, IOwinContext, T> OnCreate { get; set; }
        public Action<IdentityFactoryOptions<T>, T> OnDispose { get; set; } = (options, instance) => instance?.Dispose();

        public virtual T Create(IdentityFactoryOptions<T> options, IOwinContext context) => OnCreate == null ? default(T) : OnCreate(options, context);
        public virtual void Dispose(IdentityFactoryOptions<T> options, T instance) => OnDispose?.Invoke(options, instance);
    }

    /// <summary>Creates the object for each request, keeps it in the OWIN context and disposes it when the request ends.</summary>
    public class IdentityFactoryMiddleware<TResult, TOptions> : OwinMiddleware
        where TResult : IDisposable where TOptions : IdentityFactoryOptions<TResult>
    {
        public IdentityFactoryMiddleware(OwinMiddleware next, TOptions options) : base(next) { Options = options; }

        public TOptions Options { get; private set; }

        public override async Task Invoke(IOwinContext context)
        {
            TResult instance = Options.Provider.Create(Options, context);
            try
            {
                context.Set(OwinContextExtensions.GetKey(typeof(TResult)), instance);
                await Next.Invoke(context);
            }
            finally
            {
                Options.Provider.Dispose(Options, instance);
            }
        }
    }

    public static class OwinContextExtensions
    {
        internal static string GetKey(Type t) => "AspNet.Identity.Owin:" + t.AssemblyQualifiedName;

        public static T Get<T>(this IOwinContext context) => context.Get<T>(GetKey(typeof(T)));
        public static IOwinContext Set<T>(this IOwinContext context, T value) => context.Set(GetKey(typeof(T)), value);
        public static TManager GetUserManager<TManager>(this IOwinContext context) => context.Get<TManager>();
    }

    /// <summary>A token is the protected form of: creation time, user id, purpose, security stamp.</summary>
    public class DataProtectorTokenProvider<TUser, TKey> : IUserTokenProvider<TUser, TKey>
        where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        public DataProtectorTokenProvider(IDataProtector protector)
        {
            Protector = protector ?? throw new ArgumentNullException(nameof(protector));
            TokenLifespan = TimeSpan.FromDays(1);
        }

        public IDataProtector Protector { get; private set; }
        public TimeSpan TokenLifespan { get; set; }

        public virtual async Task<string> GenerateAsync(string purpose, UserManager<TUser, TKey> manager, TUser user)
        {
            // The library reads the stamp only when manager.SupportsUserSecurityStamp is true and
            // uses an empty one otherwise; this stub always asks the manager, here and in
            // ValidateAsync.
            string stamp = await manager.GetSecurityStampAsync(user.Id).ConfigureAwait(false);
            var memory = new MemoryStream();
            using (var writer = new BinaryWriter(memory, Encoding.UTF8, true))
            {
                writer.Write(DateTimeOffset.UtcNow.UtcTicks);
                writer.Write(Convert.ToString(user.Id));
                writer.Write(purpose ?? "");
                writer.Write(stamp ?? "");
            }
            return Convert.ToBase64String(Protector.Protect(memory.ToArray()));
        }

        /// <summary>
        /// The library catches any exception here and also rejects a token with bytes left after
        /// the stamp; this stub catches only format, cryptographic and end-of-stream errors and
        /// ignores trailing bytes.
        /// </summary>
        public virtual async Task<bool> ValidateAsync(string purpose, string token, UserManager<TUser, TKey> manager, TUser user)
        {
            try
            {
                byte[] data = Protector.Unprotect(Convert.FromBase64String(token));
                using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
                {
                    var created = new DateTimeOffset(reader.ReadInt64(), TimeSpan.Zero);
                    if (created + TokenLifespan < DateTimeOffset.UtcNow) return false;
                    if (reader.ReadString() != Convert.ToString(user.Id)) return false;
                    if (reader.ReadString() != (purpose ?? "")) return false;
                    string stamp = reader.ReadString();
                    return stamp == (await manager.GetSecurityStampAsync(user.Id).ConfigureAwait(false) ?? "");
                }
            }
            catch (Exception e) when (e is FormatException || e is System.Security.Cryptography.CryptographicException || e is EndOfStreamException)
            {
                return false;
            }
        }

        public virtual Task NotifyAsync(string token, UserManager<TUser, TKey> manager, TUser user) => Task.FromResult(0);
        public virtual Task<bool> IsValidProviderForUserAsync(UserManager<TUser, TKey> manager, TUser user) => Task.FromResult(true);
    }

    public class DataProtectorTokenProvider<TUser> : DataProtectorTokenProvider<TUser, string> where TUser : class, IUser<string>
    {
        public DataProtectorTokenProvider(IDataProtector protector) : base(protector) { }
    }
}

namespace Owin
{
    public static class AppBuilderExtensions
    {
        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<T> createCallback) where T : class, IDisposable =>
            app.CreatePerOwinContext<T>((options, context) => createCallback());

        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<IdentityFactoryOptions<T>, IOwinContext, T> createCallback) where T : class, IDisposable
        {
            var options = new IdentityFactoryOptions<T>
            {
                DataProtectionProvider = app.GetDataProtectionProvider(),
                Provider = new IdentityFactoryProvider<T> { OnCreate = createCallback },
            };
            return app.Use(typeof(IdentityFactoryMiddleware<T, IdentityFactoryOptions<T>>), options);
        }
    }
}
