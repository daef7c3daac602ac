// Stand-in for ASP.NET Identity's PasswordHasher: salted PBKDF2 (HMAC-SHA1, 1000 rounds, 16-byte salt,
// 32-byte key), stored as Base64 of a 0x00 format marker, the salt and the key.
using System;
using System.Security.Cryptography;

namespace Microsoft.AspNet.Identity
{
    public class PasswordHasher : IPasswordHasher
    {
        private const int Iterations = 1000, SaltSize = 16, KeySize = 32;

        public virtual string HashPassword(string password)
        {
            if (password == null) throw new ArgumentNullException(nameof(password));
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, SaltSize, Iterations))
            {
                var output = new byte[1 + SaltSize + KeySize];
                Buffer.BlockCopy(pbkdf2.Salt, 0, output, 1, SaltSize);
                Buffer.BlockCopy(pbkdf2.GetBytes(KeySize), 0, output, 1 + SaltSize, KeySize);
                return Convert.ToBase64String(output);
            }
        }

        public virtual PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            // A null providedPassword gives Failed here, while the library's hasher throws
            // ArgumentNullException for it; a null hashedPassword gives Failed in both.
            if (hashedPassword == null || providedPassword == null) return PasswordVerificationResult.Failed;
            byte[] stored;
            try { stored = Convert.FromBase64String(hashedPassword); }
            catch (FormatException) { return PasswordVerificationResult.Failed; }
            if (stored.Length != 1 + SaltSize + KeySize || stored[0] != 0) return PasswordVerificationResult.Failed;
            var salt = new byte[SaltSize];
            Buffer.BlockCopy(stored, 1, salt, 0, SaltSize);
            byte[] key;
            using (var pbkdf2 = new Rfc2898DeriveBytes(providedPassword, salt, Iterations)) key = pbkdf2.GetBytes(KeySize);
            int diff = 0;
            for (int i = 0; i < KeySize; i++) diff |= key[i] ^ stored[1 + SaltSize + i];
            return diff == 0 ? PasswordVerificationResult.Success : PasswordVerificationResult.Failed;
        }
    }
}
