using System.Text.RegularExpressions;
using VallaLio.Seed.NLayer.ExceptionHandling;

namespace VallaLio.Solution.SmartLoyalty.Code
{
    /// <summary>
    /// A business rule: its code and the message shown when it is broken.
    /// </summary>
    public class BusinessRuleItem
    {
        public BusinessRuleItem(string code, string message)
        {
            this.Code = code;
            this.Message = message;
        }

        public string Code { get; private set; }

        public string Message { get; private set; }

        /// <summary>
        /// New exception for this rule; the arguments fill the message's {0}, {1}...
        /// Without arguments the placeholders are left out.
        /// </summary>
        public BusinessRulesException NewBusinessException(params object[] args)
        {
            // Filling needs one argument per placeholder, or string.Format throws FormatException.
            // Without arguments each {n} and the space before it are removed, e.g. "con el código
            // {0}." becomes "con el código.".
            string message = args != null && args.Length > 0
                ? string.Format(this.Message, args)
                : Regex.Replace(this.Message, @"\s*\{\d+\}", string.Empty);
            return new BusinessRulesException(message, this.Code);
        }
    }
}
