/*
 * Issues and redeems OWIN refresh tokens backed by the MstRefreshTokens table. On create, the
 * client gets a random 32-hex-digit token while the row stores its SHA-256 hash and the serialized
 * ticket. On receive, the presented token is hashed, the row is found, its ticket restored and the
 * row deleted, so each token can be redeemed once. The synchronous members block on the async
 * ones.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AppModel.Master;
using AppUow.Master;
using Microsoft.Owin.Security.Infrastructure;

namespace AppApi.Providers
{
    /// <summary>
    /// Refresh tokens kept in MstRefreshTokens (one per user and client; logging out deletes them). The token handed out
    /// is a random id; the table keeps its hash and the protected ticket. Lifetime: the client's RefreshTokenLifeTime minutes.
    /// </summary>
    public class RefreshTokenProvider : IAuthenticationTokenProvider
    {
        public async Task CreateAsync(AuthenticationTokenCreateContext context)
        {
            string clientId = context.Ticket.Properties.Dictionary.TryGetValue("as:client_id", out var id) ? id : null;
            string lifeTime = context.OwinContext.Get<string>("as:clientRefreshTokenLifeTime");
            // If the ticket has no client id or the request's environment has no lifetime,
            // SetToken is never called and the response carries no refresh token.
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(lifeTime)) return;

            string token = Guid.NewGuid().ToString("n");
            context.Ticket.Properties.IssuedUtc = DateTime.UtcNow;
            context.Ticket.Properties.ExpiresUtc = DateTime.UtcNow.AddMinutes(Convert.ToDouble(lifeTime));

            using (var db = new MasterDbContext())
            {
                string subject = context.Ticket.Identity.Name;
                // An older token for the same user and client stops working once this save
                // succeeds.
                db.MstRefreshTokens.RemoveRange(db.MstRefreshTokens.Where(p => p.Subject == subject && p.MstClientApplicationId == clientId));
                db.MstRefreshTokens.Add(new MstRefreshToken
                {
                    Id = Hash(token),
                    Subject = subject,
                    MstClientApplicationId = clientId,
                    IssuedUtc = context.Ticket.Properties.IssuedUtc.Value,
                    ExpiresUtc = context.Ticket.Properties.ExpiresUtc.Value,
                    ProtectedTicket = context.SerializeTicket()
                });
                await db.SaveChangesAsync();
            }
            // The token is handed out only after the save succeeds; a failed save throws before
            // the client gets anything.
            context.SetToken(token);
        }

        public async Task ReceiveAsync(AuthenticationTokenReceiveContext context)
        {
            // The table holds only hashes, so the lookup hashes the presented token the same way
            // it was stored.
            string hashed = Hash(context.Token);
            using (var db = new MasterDbContext())
            {
                var row = db.MstRefreshTokens.FirstOrDefault(p => p.Id == hashed);
                // An unknown or already used token leaves the ticket unset, so the refresh is
                // refused.
                if (row == null) return;
                context.DeserializeTicket(row.ProtectedTicket);
                db.MstRefreshTokens.Remove(row);
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// OWIN may call either form; this one blocks the calling thread until the database work
        /// finishes.
        /// </summary>
        public void Create(AuthenticationTokenCreateContext context) => CreateAsync(context).GetAwaiter().GetResult();

        public void Receive(AuthenticationTokenReceiveContext context) => ReceiveAsync(context).GetAwaiter().GetResult();

        private static string Hash(string token)
        {
            // SHA-256 over the UTF-8 bytes, Base64 encoded: 32 bytes give a 44-character string
            // whatever the input length.
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(token ?? "")));
        }
    }
}
