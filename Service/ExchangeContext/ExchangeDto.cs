/*
 * Describes an exchange of points by a customer at a branch office, with the options taken and the
 * articles given held as two separate lists; it has no logic.
 */
using System;
using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.ExchangeContext
{
    /// <summary>
    /// Data of an exchange of points for exchange options
    /// </summary>
    public class ExchangeDto
    {
        public int Id { get; set; }
        public Guid BranchOfficeId { get; set; }
        public Guid CustomerId { get; set; }
        public int? CustomerCardId { get; set; }
        /// <summary>
        /// ExchangeDate and CustomerCardId are nullable; the other scalars are not.
        /// </summary>
        public DateTimeOffset? ExchangeDate { get; set; }
        public int Points { get; set; }
        public List<ExchangeExchangeOptionDto> ExchangeExchangeOptions { get; set; }
        public List<ExchangeDetailDto> Detail { get; set; }
    }
}
