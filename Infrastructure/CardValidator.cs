using System.Linq;

namespace VallaLio.Solution.SmartLoyalty.Infrastructure
{
    /// <summary>
    /// Validates the number of a loyalty card: 8 to 19 digits whose last one is the Luhn check digit
    /// </summary>
    internal static class CardValidator
    {
        public static bool ValidateCard(string cardNumber)
        {
            if (string.IsNullOrEmpty(cardNumber) || cardNumber.Length < 8 || cardNumber.Length > 19 || !cardNumber.All(char.IsDigit))
                return false;

            var sum = 0;
            for (int i = 0; i < cardNumber.Length; i++)
            {
                // Digits are taken from the right; every second one is doubled and reduced to one
                // digit, e.g. 7 gives 14, counted as 5.
                var digit = cardNumber[cardNumber.Length - 1 - i] - '0';
                if (i % 2 == 1)
                    digit = digit * 2 > 9 ? digit * 2 - 9 : digit * 2;
                sum += digit;
            }
            // The number is valid only when this weighted sum ends in zero.
            return sum % 10 == 0;
        }
    }
}
