using System;

namespace VallaLio.Solution.SmartLoyalty.Service.ExchangeContext
{
    /// <summary>
    /// An article given in an exchange
    /// </summary>
    public class ExchangeDetailDto
    {
        public int Amount { get; set; }
        public int ArticleId { get; set; }
        /// <summary>
        /// Points to one ExchangeExchangeOptionDto by its Guid id.
        /// </summary>
        public Guid ExchangeExchangeOptionId { get; set; }
    }
}
