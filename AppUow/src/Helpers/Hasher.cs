/*
 * Hashes a string's UTF-8 bytes with SHA-256 and returns the digest as Base64. The 32-byte digest
 * always gives a 44-character string ending in "=".
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AppUow.Helpers
{
    public class Hasher
    {
        public static string GetHash(string input)
        {
            HashAlgorithm hashAlgorithm = new SHA256CryptoServiceProvider();

            // Encoding.GetBytes throws ArgumentNullException for a null input.
            byte[] byteValue = System.Text.Encoding.UTF8.GetBytes(input);

            byte[] byteHash = hashAlgorithm.ComputeHash(byteValue);

            return Convert.ToBase64String(byteHash);
        }
    }
}
