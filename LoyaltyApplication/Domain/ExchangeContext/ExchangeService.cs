/*
 * Records and reverses point exchanges for a customer. NewExchange prices the chosen options,
 * checks the customer's balance, writes a negative points entry and adds an Exchange carrying it,
 * leaving ApplyChanges to the caller; AddExchange wraps it and applies changes. InvalidateExchange
 * writes the opposite entry and links it to the exchange, subject to branch, repeat and age rules.
 * CustomerService and ExchangeOptionService are built on this service's own context.
 */
using System;
using System.Linq;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Code;
using VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext;
using VallaLio.Solution.LoyaltyApplication.Domain.ExchangeOptionContext;
using VallaLio.Solution.LoyaltyApplication.Domain.Infrastructure;
using VallaLio.Solution.LoyaltyApplication.Service.ExchangeContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.ExchangeContext
{
    internal class ExchangeService : DomainService
    {
        public ExchangeService(IDataContext context) : base(context) { }

        IDataView<Exchange, Int32> ViewExchange { get { return Context.GetView<Exchange, Int32>(); } }

        public Exchange AddExchange(ExchangeDto exchangeInfo)
        {
            var exchange = NewExchange(exchangeInfo);
            Context.ApplyChanges();

            return exchange;
        }

        public Exchange NewExchange(ExchangeDto exchangeInfo)
        {
            var svcCustomer = new CustomerService(Context);
            var svcExchangeOption = new ExchangeOptionService(Context);

            // Cost is summed over the ids of the chosen options, one id per option entry in the
            // DTO.
            int points = svcExchangeOption.SumPoints(exchangeInfo.ExchangeExchangeOptions.Select(r => r.ExchangeOptionId).ToList());

            var customer = svcCustomer.GetCustomer(exchangeInfo.CustomerId);
            // Balance is the sum of all log entries, debits included: a balance of 120 against a
            // cost of 150 throws, while exactly 150 passes.
            if (customer.PointsLog.Sum(r => r.Points) < points)
                throw BusinessRulesCode.CustomerPointsNotEnoughForExchange.NewBusinessException();

            DateTimeOffset now = DateTimeOffset.Now;

            // The computed cost overwrites any Points value sent in the DTO before the debit is
            // logged.
            exchangeInfo.Points = points;

            // The debit is the negated cost: 150 points become an entry of -150 stamped with the
            // same time as the exchange.
            var logPoints = svcCustomer.NewCustomerPoints(exchangeInfo.CustomerId, 
                                                            CodeConst.EventType.DiscountPointsByExchange.Code, 
                                                            CodeConst.EventType.DiscountPointsByExchange.Description, 
                                                            exchangeInfo.Points * -1, 
                                                            now);

            // Ids for the exchange and each option link come from the DTO, so details can point at
            // their option link by the same Guid.
            var exchange = new Exchange
            {
                Id = exchangeInfo.Id,
                BranchOfficeId = exchangeInfo.BranchOfficeId,
                CustomerId = exchangeInfo.CustomerId,
                ExchangeDate = now,
                Detail = exchangeInfo.Detail.Select(r => new ExchangeDetail
                {
                    Amount = r.Amount,
                    ArticleId = r.ArticleId,
                    ExchangeExchangeOptionId = r.ExchangeExchangeOptionId
                }).ToList(),
                ExchangeOption = exchangeInfo.ExchangeExchangeOptions.Select(r => new ExchangeExchangeOption
                {
                    ExchangeOptionId = r.ExchangeOptionId,
                    Id = r.Id,
                }).ToList(),
                PointsLog = logPoints,
                CustomerCardId = exchangeInfo.CustomerCardId,
            };

            ViewExchange.Add(exchange);
            return exchange;
        }

        public Exchange InvalidateExchange(int exchangeId, Guid branchOfficeId)
        {
            DateTimeOffset now = DateTimeOffset.Now;
            var svcCustomer = new CustomerService(Context);
            var exchangeRow = ViewExchange.Get(exchangeId);

            // Checks run in order branch office, already invalidated, then age, so a foreign
            // branch is reported first.
            if (!exchangeRow.BranchOfficeId.Equals(branchOfficeId))
                throw BusinessRulesCode.InvalidatingOperationNotSameBranchoffice.NewBusinessException();

            if (exchangeRow.InvalidatedPointsLogId.HasValue )
                throw BusinessRulesCode.InvalidateOfInvalidatedOperation.NewBusinessException();

            // The one-day window must be exceeded: an exchange made at 10:00 can still be
            // invalidated at 10:00 the next day, not a minute later.
            if ((now - exchangeRow.ExchangeDate) > new TimeSpan(1, 0, 0, 0))
                throw BusinessRulesCode.InvalidatingOperationOutOfDate.NewBusinessException();

            // Negating the original debit returns the points: a -150 entry yields +150.
            var logPoints = svcCustomer.NewCustomerPoints(exchangeRow.CustomerId,
                                                            CodeConst.EventType.ReturnPointsByExchageInvalidation.Code,
                                                            CodeConst.EventType.ReturnPointsByExchageInvalidation.Description,
                                                            exchangeRow.PointsLog.Points * -1,
                                                            now);
            exchangeRow.InvalidatedPointsLog = logPoints;

            ViewExchange.Modify(exchangeRow);
            Context.ApplyChanges();

            return exchangeRow;
        }
    }
}
