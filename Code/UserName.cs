using System.Globalization;

namespace VallaLio.Solution.SmartLoyalty.Code
{
    /// <summary>
    /// Builds the login names of the users the system creates (e.g. "FA{0}" for a franchise group administrator)
    /// </summary>
    public static class UserName
    {
        /// <summary>
        /// Invariant culture formats culture-sensitive arguments such as decimals or dates the same
        /// way on any server.
        /// </summary>
        public static string Get(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
