using System;

namespace VallaLio.Solution.SmartLoyalty.Service.ExchangeContext
{
    /// <summary>
    /// An exchange option taken in an exchange
    /// </summary>
    public class ExchangeExchangeOptionDto
    {
        /// <summary>
        /// A Guid id, referred to by ExchangeDetailDto.ExchangeExchangeOptionId.
        /// </summary>
        public Guid Id { get; set; }
        public int ExchangeOptionId { get; set; }
    }
}
