/*
 * Records point-of-sale purchases for a loyalty scheme. It scores points from the sale's product
 * rows and promotions, then either credits them to a known customer or parks them in a
 * pending-affiliate record keyed by identity code, series and card number. Pending sales are
 * attached later, once a card with that number belongs to the customer. A sale can be reversed
 * within a day by logging the negated points. All reads and writes go through views taken from the
 * shared data context, and only AddSale, LinkSalePendings and InvalidateSale call ApplyChanges, so
 * anyone calling NewSale alone must commit the context themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.Core;
using VallaLio.Seed.Core.Domain;
using VallaLio.Seed.NLayer.Application;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Solution.LoyaltyApplication.Code;
using VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext;
using VallaLio.Solution.LoyaltyApplication.Domain.EventTypeContext;
using VallaLio.Solution.LoyaltyApplication.Domain.Infrastructure;
using VallaLio.Solution.LoyaltyApplication.Infrastructure;
using VallaLio.Solution.LoyaltyApplication.Service.SaleContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.SaleContext
{
    class SaleService : DomainService
    {
        public SaleService(IDataContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Each view is fetched from Context on every access; nothing is cached here, so all views
        /// share the context's staged changes.
        /// </summary>
        IDataView<Sale, int> ViewSale
        {
            get
            {
                return Context.GetView<Sale, int>();
            }
        }

        IDataView<SalePendingAffiliate, int> ViewSalePendingAffiliate
        {
            get
            {
                return Context.GetView<SalePendingAffiliate, int>();
            }
        }

        IDataView<ProductContext.Product, int> ViewProduct
        {
            get
            {
                return Context.GetView<ProductContext.Product, int>();
            }
        }

        IDataView<PromotionContext.Promotion, int> ViewPromotion
        {
            get
            {
                return Context.GetView<PromotionContext.Promotion, int>();
            }
        }

        public IEnumerable<Sale> QuerySale(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, ICollection<FilterInfo> filterInfo)
        {
            // Only a "SaleDate" sort field, matched case-insensitively, becomes an ordering; any
            // other field is skipped without error, and sortInfo must not be null because it is
            // enumerated directly.
            var orderBy = new List<IOrderByExpression<Sale>>();
            foreach (var sorting in sortInfo)
            {
                if (sorting.Field.Equals("SaleDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderBy.Add(new OrderByExpression<Sale, DateTimeOffset>(s => s.SaleDate, sorting.Direction));
                }
            }
            return ViewSale.Query(pageIndex, pageSize, orderBy.ToArray(), GetSaleSpecification(filterInfo));
        }

        public void LinkSalePendings(Domain.CustomerContext.Customer customer, CustomerService customerSvc)
        {
            try
            {
                // Picks the pending records whose identity code and series match the customer's
                // person case-insensitively and that are not yet tied to a card.
                var salePendings = ViewSalePendingAffiliate.Query(p => p.CustomerUidCode.Equals(customer.Person.UidCode, StringComparison.InvariantCultureIgnoreCase) && p.CustomerUidSerie.Equals(customer.Person.UidSerie, StringComparison.InvariantCultureIgnoreCase) && !p.CardId.HasValue);
                foreach (var salePending in salePendings)
                {
                    // A sale that already has a customer is left untouched, so running this again
                    // does not credit the same sale twice.
                    if (!salePending.Sale.CustomerId.HasValue)
                    {
                        var card = customerSvc.GetCustomerCard(salePending.CardNumber);
                        // The card is found by the number stored on the pending record and linked
                        // only if it belongs to this customer; otherwise the record stays pending
                        // for a later call.
                        if (card != null && card.CustomerId == customer.Id)
                        {
                            // link the sale
                            salePending.Sale.CustomerCardId = card.Id;
                            salePending.Sale.CustomerId = customer.Id;
                            // The points entry is dated with the original sale date rather than
                            // the linking time.
                            salePending.Sale.PointsLog = customerSvc.NewCustomerPoints(customer.Id, CodeConst.EventType.EarnPointsByBuying.Code, CodeConst.EventType.EarnPointsByBuying.Description, salePending.Points, salePending.Sale.SaleDate);
                            ViewSale.Modify(salePending.Sale);

                            // link the card
                            salePending.CardId = card.Id;
                            // Setting CardId removes the record from the query above on later
                            // runs.
                            ViewSalePendingAffiliate.Modify(salePending);
                        }
                    }
                }

                // All modifications from the loop are committed together in one ApplyChanges.
                Context.ApplyChanges();
            }
            catch (Exception ex)
            {
                // Any failure, including one from the commit, is rethrown as LinkSalePendigFail,
                // and only the original message is passed on.
                throw BusinessRulesCode.LinkSalePendigFail.NewBusinessException(ex.Message);
            }
        }

        public Sale AddSale(SaleAddDto saleInfo)
        {
            // AddSale is NewSale followed by a commit of everything it staged.
            var sale = NewSale(saleInfo);
            Context.ApplyChanges();
            return sale;
        }

        public Sale NewSale(SaleAddDto saleInfo)
        {
            SalePendingAffiliate salePending = null;

            // The CustomerService shares this context, so its points log is saved in the same
            // commit as the sale.
            var customerSvc = new CustomerService(Context);

            // Card checks run only for a known customer. A given card id must exist and belong to
            // that customer. A card number that matches no card is accepted as is.
            if (saleInfo.CustomerId.HasValue)
            {
                if (saleInfo.CustomerCardId.HasValue)
                {
                    var investigateCard = customerSvc.GetCustomerCard(saleInfo.CustomerCardId.Value);
                    if (investigateCard == null)
                    {
                        throw BusinessRulesCode.CardNotExists.NewBusinessException();
                    }

                    var customerId = investigateCard.CustomerId;
                    if (!customerId.Equals(saleInfo.CustomerId))
                    {
                        throw BusinessRulesCode.CustomerIdAndCardNumberNotCompatible.NewBusinessException();
                    }
                }
                else if (!string.IsNullOrWhiteSpace(saleInfo.CardNumber))
                {
                    var customerCard = customerSvc.GetCustomerCard(saleInfo.CardNumber);
                    if (customerCard != null)
                    {
                        if (!customerCard.CustomerId.Equals(saleInfo.CustomerId))
                        {
                            throw BusinessRulesCode.CustomerIdAndCardNumberNotCompatible.NewBusinessException();
                        }
                        // Writes the resolved card id back onto the caller's DTO, which is then
                        // copied into the Sale.
                        saleInfo.CustomerCardId = customerCard.Id;
                    }
                }
            }

            // compute the score
            int sumPoints = 0;

            // product
            sumPoints = SumPointsProduct(saleInfo.Detail.Where(r => r.SalePromotionId == null && r.ArticleId != null).Select(r => new ForSumPoints() { Amount = r.Amount, Id = r.ArticleId.Value }).ToList());
            // promotion
            sumPoints += SumPointsPromotion(saleInfo.SalePromotions.GroupBy(r => r.PromotionId).Select(s => new ForSumPoints() { Amount = s.Count(), Id = s.Key }).ToList());

            // Product rows that belong to a sale promotion or have no article are left out of the
            // product sum, so those items score only through their promotion. Promotions are
            // grouped by id and counted: two entries for a promotion worth 10 points add 2 × 10 =
            // 20. Any Points value sent in the DTO is overwritten.
            saleInfo.Points = sumPoints;

            // Affiliate Pending
            if (!saleInfo.CustomerId.HasValue)
            {
                // Without a customer, the sale needs identity code, series and a valid card number
                // to be kept as pending, and its card id is cleared until LinkSalePendings links
                // it.
                salePending = NewPendingAffiliate(saleInfo.CustomerUidCode, saleInfo.CustomerUidSerie, saleInfo.CardNumber, saleInfo.Points);
                saleInfo.CustomerCardId = null;
            }

            // Compute points for sale
            var dateSale = DateTimeOffset.Now;

            // Only a known customer gets a points entry now, dated with the same Now value used as
            // the sale date; pending sales get theirs when linked.
            CustomerPointsLog pointsLog = null;
            if (saleInfo.CustomerId.HasValue)
            {
                pointsLog = customerSvc.NewCustomerPoints(saleInfo.CustomerId.Value, CodeConst.EventType.EarnPointsByBuying.Code, CodeConst.EventType.EarnPointsByBuying.Description, saleInfo.Points, dateSale);
            }

            // sale
            var sale = new Sale()
            {
                BranchOfficeId = saleInfo.BranchOfficeId,
                CustomerCardId = saleInfo.CustomerCardId,
                CustomerId = saleInfo.CustomerId,
                Delivery = saleInfo.Delivery,
                PaymentTypeCode = saleInfo.PaymentTypeCode,
                SaleDate = dateSale,
                SalePendingAffiliate = salePending,
                Detail = saleInfo.Detail.Select(r => new SaleDetail() { Amount = r.Amount, PosArticleRef = r.PosArticleRef, ArticleId = r.ArticleId, SalePromotionId = r.SalePromotionId }).ToList(),
                SalePromotions = saleInfo.SalePromotions.Select(r => new SalePromotion() { PromotionId = r.PromotionId, Id = r.Id }).ToList(),
                PointsLog = pointsLog
            };

            // The sale, its details, promotions, pending record and points entry are only staged
            // here.
            ViewSale.Add(sale);
            return sale;
        }

        /// <summary>
        /// Returns nothing and throws when the pending sales already filed under this card number
        /// clash with the given identity or predate formDate.
        /// </summary>
        public void EvalPendingAffiliate(string uidCode, string uidSerie, string customerCardNumber, DateTime formDate)
        {
            if (uidCode == null)
                throw new ArgumentNullException("uidCode");

            if (uidSerie == null)
                throw new ArgumentNullException("uidSerie");

            if (customerCardNumber == null)
                throw new ArgumentNullException("customerCardNumber");

            // Matches the card number case-insensitively and includes records already linked to a
            // card.
            var pendingQuery = ViewSalePendingAffiliate.Query(r => r.CardNumber.Equals(customerCardNumber, StringComparison.InvariantCultureIgnoreCase));
            if (pendingQuery.Any(r => !r.CustomerUidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) || !r.CustomerUidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw BusinessRulesCode.UidAndCardNumberNotCompatible.NewBusinessException();
            }

            // formDate is converted to DateTimeOffset for this comparison, using a zero offset for
            // a UTC DateTime and the local offset otherwise.
            if (pendingQuery.Any(r => r.Sale.SaleDate < formDate))
            {
                throw BusinessRulesCode.PosOperationPreviousToForm.NewBusinessException();
            }
        }

        /// <summary>
        /// Checks run in order: same branch office, not already invalidated, not pending, and
        /// within one day of the sale.
        /// </summary>
        public Sale InvalidateSale(int saleId, Guid branchOfficeId)
        {
            var dateInvalidation = DateTimeOffset.Now;

            var customerSvc = new CustomerService(Context);

            var sale = ViewSale.Get(saleId);
            if (!sale.BranchOfficeId.Equals(branchOfficeId))
            {
                throw BusinessRulesCode.InvalidatingOperationNotSameBranchoffice.NewBusinessException();
            }

            if (sale.InvalidatedPointsLogId.HasValue)
            {
                throw BusinessRulesCode.InvalidateOfInvalidatedOperation.NewBusinessException();
            }

            if (sale.CustomerId == null)
            {
                throw BusinessRulesCode.InvalidatingPendingOperation.NewBusinessException();
            }

            // The window is strict: a sale exactly 24 hours old can still be invalidated, but one
            // 24 hours and one minute old cannot.
            if (dateInvalidation - sale.SaleDate > TimeSpan.FromDays(1))
            {
                throw BusinessRulesCode.InvalidatingOperationOutOfDate.NewBusinessException();
            }

            // Logs the negated points of the original entry, so a sale that earned 30 points adds
            // a −30 entry dated now.
            var customerPL = customerSvc.NewCustomerPoints(sale.CustomerId.Value, CodeConst.EventType.RemovePointsBySaleInvalidation.Code, CodeConst.EventType.RemovePointsBySaleInvalidation.Description, sale.PointsLog.Points * -1, dateInvalidation);
            // Setting InvalidatedPointsLog is what blocks a second invalidation through the check
            // above.
            sale.InvalidatedPointsLog = customerPL;
            ViewSale.Modify(sale);
            Context.ApplyChanges();

            return sale;
        }

        /// <summary>
        /// With a null list every sale matches. Each "SaleDate" filter is ANDed in, and other
        /// filter names are skipped.
        /// </summary>
        static Specification<Sale> GetSaleSpecification(IEnumerable<FilterInfo> filterInfo)
        {
            Specification<Sale> spec = new TrueSpecification<Sale>();
            if (filterInfo == null)
            {
                return spec;
            }
            foreach (var filter in filterInfo)
            {
                if (filter.Spec.Equals("SaleDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    spec &= SpecSaleBySaleDate(filter.Value);
                }
            }
            return spec;
        }

        static Specification<Sale> SpecSaleBySaleDate(string value)
        {
            // DateTimeOffset.Parse throws on text it cannot read. The match spans 24 hours from
            // the parsed instant, so a value at midnight covers that whole day, excluding the next
            // midnight.
            var saleDate = DateTimeOffset.Parse(value);
            return new DirectSpecification<Sale>(s => s.SaleDate >= saleDate && s.SaleDate < saleDate.AddDays(1));
        }

        static SalePendingAffiliate NewPendingAffiliate(string uidCode, string uidSerie, string cardNumber, int points)
        {

            // Whitespace-only values count as missing. The checks run in this order: series, code,
            // card number, then card validity.
            if (string.IsNullOrWhiteSpace(uidSerie))
            {
                throw new ArgumentNullException("uidSerie");
            }

            if (string.IsNullOrWhiteSpace(uidCode))
            {
                throw new ArgumentNullException("uidCode");
            }

            if (string.IsNullOrWhiteSpace(cardNumber))
            {
                throw new ArgumentNullException("cardNumber");
            }

            if (!CardValidator.ValidateCard(cardNumber))
            {
                throw BusinessRulesCode.InvalidCardNumber.NewBusinessException();
            }

            // The record is not given its Sale here; NewSale links it by assigning it to the new
            // Sale's SalePendingAffiliate.
            return new SalePendingAffiliate() { CardNumber = cardNumber, CustomerUidCode = uidCode, CustomerUidSerie = uidSerie, Points = points };
        }

        /// <summary>
        /// Only products with positive points are loaded, in one query for all ids. Each row adds
        /// amount × points, so 4 units of a 3-point article give 12, and rows repeating the same
        /// article each count.
        /// </summary>
        int SumPointsProduct(ICollection<ForSumPoints> forSum)
        {
            var sumPoints = 0;
            var ids = forSum.Select(s => s.Id);
            var products = ViewProduct.Query(r => ids.Contains(r.Id) && r.Points > 0).Select(r => new { r.Id, r.Points });
            foreach (var item in forSum)
            {
                var product = products.FirstOrDefault(r => r.Id.Equals(item.Id));
                if (product != null)
                {
                    sumPoints += item.Amount * product.Points;
                }
            }
            return sumPoints;
        }

        /// <summary>
        /// Works like SumPointsProduct, but Amount is how many times the promotion appears in the
        /// sale, and only promotions with positive points count.
        /// </summary>
        int SumPointsPromotion(ICollection<ForSumPoints> forSum)
        {
            var sumPoints = 0;
            var ids = forSum.Select(s => s.Id);
            var promotions = ViewPromotion.Query(r => ids.Contains(r.Id) && r.Points > 0).Select(r => new { r.Id, r.Points });
            foreach (var item in forSum)
            {
                var promotion = promotions.FirstOrDefault(r => r.Id.Equals(item.Id));
                if (promotion != null)
                {
                    sumPoints += item.Amount * promotion.Points;
                }
            }
            return sumPoints;
        }
    }
}
