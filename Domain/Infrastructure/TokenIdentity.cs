/*
 * Generates random 9-character tokens made of three decimal digits, three hex digits and three
 * decimal digits, drawn from a cryptographic random source. It also passes tokens through
 * Crypto.Encode and Crypto.Decode with a fixed HashId.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using VallaLio.Seed.Cryptography;

namespace VallaLio.Solution.SmartLoyalty.Domain.Infrastructure
{
    internal static class TokenIdentity
    {
        #region Generator
        private const int HashId = 0;
        public static string New()
        {
            using (var random = new RNGCryptoServiceProvider())
            {
                // NextInt excludes maxValue, so the decimal parts fall in 100 to 998 and the hex
                // part in 256 to 4095, which X3 always renders as exactly three digits, 100 to
                // FFF.
                var leadingDigits = NextInt(random, 100, 999).ToString(CultureInfo.InvariantCulture);
                var hexDigits = NextInt(random, 256, 4096).ToString("X3");
                var trailingDigits = NextInt(random, 100, 999).ToString(CultureInfo.InvariantCulture);
                return leadingDigits + hexDigits + trailingDigits;
            }
        }
        private static int NextInt(RandomNumberGenerator random, int minValue, int maxValue)
        {
            var range = (uint)(maxValue - minValue);
            // limit is the largest multiple of range not above uint.MaxValue; values at or above
            // it are redrawn so every remainder of range is equally likely.
            var limit = uint.MaxValue - uint.MaxValue % range;
            var bytes = new byte[4];
            uint value;
            do
            {
                random.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);
            return minValue + (int)(value % range);
        }
        public static string NewCrypto()
        {
            return Encode(New());
        }
        public static string Decode(string crypto)
        {
            return Crypto.Decode(crypto, HashId);
        }
        public static string Encode(string token)
        {
            return Crypto.Encode(token, HashId);
        }
        #endregion
    }
}
