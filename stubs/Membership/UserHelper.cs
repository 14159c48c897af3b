// Stand-in for the Membership service (VallaLio.Business.Membership): password hashing.
using System;
using System.Security.Cryptography;
using System.Text;

namespace VallaLio.Business.Membership.Helper
{
    public static class UserHelper
    {
        /// <summary>The stored form of a password: salt$hash; the salt is taken from cryptoPass when given.</summary>
        public static string GetCryptoPass(string userName, string password, string cryptoPass)
        {
            var salt = cryptoPass != null && cryptoPass.Contains('$')
                ? cryptoPass.Substring(0, cryptoPass.IndexOf('$'))
                : Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(salt + (userName ?? "").ToLowerInvariant() + password));
            return salt + "$" + Convert.ToHexString(hash);
        }
    }
}
