// Stand-in for the maker's framework (VallaLio.Seed.Cryptography): hashing, and reversible encoding of tokens.
using System;
using System.Security.Cryptography;
using System.Text;

namespace VallaLio.Seed.Cryptography
{
    public static class Crypto
    {
        public static string GetHash(string text)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        public static string Encode(string token, int hashId)
        {
            using (var aes = NewAes(hashId))
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(token), aes.IV));
        }

        public static string Decode(string crypto, int hashId)
        {
            using (var aes = NewAes(hashId))
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(crypto), aes.IV));
        }

        /// <summary>The key and vector of one hash id, derived from it.</summary>
        private static Aes NewAes(int hashId)
        {
            var secret = SHA256.HashData(Encoding.UTF8.GetBytes("VallaLio.Seed.Cryptography/" + hashId));
            var aes = Aes.Create();
            aes.Key = secret;
            aes.IV = MD5.HashData(secret);
            return aes;
        }
    }
}
