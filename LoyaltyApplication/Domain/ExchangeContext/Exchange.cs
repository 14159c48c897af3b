/*
 * Entities for spending customer points: an Exchange records when, at which branch office and with
 * which card a customer exchanged, plus the chosen options and the articles with amounts.
 * ExchangeExchangeOption links an Exchange to one ExchangeOption under a Guid key, and each
 * ExchangeDetail names an article and amount tied both to the Exchange and to one of those option
 * links.
 */
using System;
using System.Collections.Generic;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Domain.CardContext;
using VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext;
using VallaLio.Solution.LoyaltyApplication.Domain.ExchangeOptionContext;
using VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext;
using VallaLio.Solution.LoyaltyApplication.Domain.ProductContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.ExchangeContext
{
    public class Exchange : EntityAutoInc
    {
        public DateTimeOffset ExchangeDate { get; set; }

        public Guid BranchOfficeId { get; set; }
        public virtual BranchOffice BranchOffice { get; set; }

        public virtual ICollection<ExchangeDetail> Detail { get; set; }
        public virtual ICollection<ExchangeExchangeOption> ExchangeOption { get; set; }

        public Guid CustomerId { get; set; }
        public virtual Customer Customer { get; set; }

        public int? CustomerCardId { get; set; }
        public virtual CustomerCard CustomerCard { get; set; }

        /// <summary>
        /// Points log entry that debited the customer for this exchange;
        /// ExchangeService.NewExchange sets it.
        /// </summary>
        public int PointsLogId { get; set; }
        public virtual CustomerPointsLog PointsLog { get; set; }

        /// <summary>
        /// Stays null until the exchange is invalidated; ExchangeService checks HasValue here to
        /// refuse a second invalidation.
        /// </summary>
        public int? InvalidatedPointsLogId { get; set; }
        public virtual CustomerPointsLog InvalidatedPointsLog { get; set; }
    }

    public class ExchangeDetail : EntityAutoInc
    {
        public int Amount { get; set; }

        public int ExchangeId { get; set; }
        public virtual Exchange Exchange { get; set; }

        public Guid ExchangeExchangeOptionId { get; set; }
        public virtual ExchangeExchangeOption ExchangeExchangeOption { get; set; }

        public int ArticleId { get; set; }
        public virtual Article Article { get; set; }
    }


    public class ExchangeExchangeOption : EntityGuid
    {
        public virtual ICollection<ExchangeDetail> Detail { get; set; }

        public int ExchangeOptionId { get; set; }
        public virtual ExchangeOption ExchangeOption { get; set; }

        public int ExchangeId { get; set; }
        public virtual Exchange Exchange { get; set; }
    }
}
