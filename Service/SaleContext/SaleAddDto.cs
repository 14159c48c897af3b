/*
 * Carries a new sale: a branch office, several optional ways to name the customer, payment and
 * delivery data, and two lists. Entries in the two lists link by Guid, with
 * SaleDetailDto.SalePromotionId matching SalePromotionDto.Id.
 */
using System;
using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.SaleContext
{
    /// <summary>
    /// Data of a new sale
    /// </summary>
    public class SaleAddDto
    {
        public Guid BranchOfficeId { get; set; }
        public Guid? CustomerId { get; set; }
        public int? CustomerCardId { get; set; }
        public string CardNumber { get; set; }
        public string CustomerUidCode { get; set; }
        public string CustomerUidSerie { get; set; }
        public bool Delivery { get; set; }
        public string PaymentTypeCode { get; set; }
        public int Points { get; set; }
        public List<SaleDetailDto> Detail { get; set; }
        public List<SalePromotionDto> SalePromotions { get; set; }
    }
}
