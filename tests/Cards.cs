/*
 * Makes unique 16-digit card numbers that start with 6042 and end in a Luhn check digit.
 * Interlocked keeps numbers unique if tests call it at the same time.
 */
using System.Linq;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    /// <summary>
    /// Card numbers that pass the Luhn check.
    /// </summary>
    internal static class Cards
    {
        private static int next = 1000;

        public static string NewNumber()
        {
            var body = "6042" + System.Threading.Interlocked.Increment(ref next).ToString("D11");
            // Doubles every second digit from the right of the body. For 1001 the body
            // 604200000001001 sums to 16, which gives check digit 4.
            var sum = body.Reverse().Select((c, i) => { var d = (c - '0') * (i % 2 == 0 ? 2 : 1); return d > 9 ? d - 9 : d; }).Sum();
            return body + (char)('0' + (10 - sum % 10) % 10);
        }
    }
}
