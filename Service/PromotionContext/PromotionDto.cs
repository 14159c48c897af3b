/*
 * Carries one promotion as plain settable properties with no logic of its own: price and points, a
 * validity window set by dates and minutes, weekday and holiday flags, who it applies to,
 * activation dates, and its article groups.
 */
using System;
using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.PromotionContext
{
    /// <summary>
    /// Data of a promotion
    /// </summary>
    public class PromotionDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Points { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Nullable, unlike Points and Price, so a promotion can carry no quantity at all.
        /// </summary>
        public int? Quantity { get; set; }
        /// <summary>
        /// The validity dates are DateTime with no offset, while the audit dates below are
        /// DateTimeOffset.
        /// </summary>
        public DateTime ValidSinceDate { get; set; }
        public DateTime ValidToDate { get; set; }
        public int ValidSinceMinute { get; set; }
        public int ValidToMinute { get; set; }
        public bool Sunday { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Holiday { get; set; }
        public bool OnlyLoyal { get; set; }
        public bool MandatoryForAll { get; set; }
        public int? EnabledForCustomer { get; set; }
        public string ReferredCode { get; set; }
        public string Tags { get; set; }
        public int GiftWeightGrams { get; set; }
        public bool CustomerSpecial { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public DateTimeOffset? ActivatedDate { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public string DeactivateNote { get; set; }
        /// <summary>
        /// Both lists start null. Each group holds an Amount, a UnitPrice and Details, and each
        /// detail names an article by ArticleId.
        /// </summary>
        public List<PromotionGroupDto> Groups { get; set; }
        public List<PromotionApplyDto> PromotionApplyDtos { get; set; }
    }
}
