/*
 * Describes an exchange option with its points cost, optional price and quantity, validity window,
 * activation state and groups of articles; it has no logic.
 */
using System;
using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.ExchangeOptionContext
{
    /// <summary>
    /// Data of an exchange option
    /// </summary>
    public class ExchangeOptionDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Points { get; set; }
        public decimal? Price { get; set; }
        /// <summary>
        /// Price and Quantity are nullable, but the validity dates below are not, so both bounds
        /// always hold a value.
        /// </summary>
        public int? Quantity { get; set; }
        public DateTime ValidSinceDate { get; set; }
        public DateTime ValidToDate { get; set; }
        public DateTimeOffset? ActivatedDate { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        public string ReferredCode { get; set; }
        public List<ExchangeOptionGroupDto> Groups { get; set; }
    }
}
