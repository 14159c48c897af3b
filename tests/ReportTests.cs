/*
 * Checks the report service against data produced through the sale, exchange, card and customer
 * services. NewShop gives each test its own franchise group, branch office and customer, so
 * measures can be read by that office's id even though the database is shared. Buy and NewPending
 * add sales for customers or for pending card holders, and ValueOf and Result pull out one measure
 * value or one result attribute. The tests cover same-day totals, period boundaries with
 * back-dated data, pending-holder ageing, the 90-day points-due report, and leaving out
 * invalidated sales and exchanges.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.CodeTable;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CardContext;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Domain.ReportContext;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
using VallaLio.Solution.SmartLoyalty.Service.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Service.ExchangeOptionContext;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;
using VallaLio.Solution.SmartLoyalty.Service.SaleContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class ReportTests
    {
        /// <summary>
        /// Midnight of the current UTC date with zero offset, computed once. The report methods
        /// taking DateTimeOffset get this value, while the customer count queries get the local
        /// DateTime.Today.
        /// </summary>
        private static readonly DateTimeOffset Today = new DateTimeOffset(DateTime.UtcNow.Date, TimeSpan.Zero);
        private readonly Database database;
        /// <summary>
        /// One user store per test instance, shared by NewShop and the tests, so the shop's staff
        /// user can be looked up and named as the enroller of later registrations.
        /// </summary>
        private readonly InMemoryUserManagementService users = new InMemoryUserManagementService();

        public ReportTests(Database database)
        {
            this.database = database;
        }

        /// <summary>A branch office of a group of its own, a customer registered there, and what the services made for it.</summary>
        private class Shop
        {
            /// <summary>
            /// GroupId and OfficeId scope the reports and key their measures, and CustomerId and
            /// CardId identify the customer in sales and exchanges.
            /// </summary>
            public Guid GroupId, OfficeId, CustomerId;
            public string EnrolledBy;
            public int CardId, ProductId, SaleId, OptionId, ExchangeId;
        }

        /// <summary>The customer (uid <paramref name="uid"/>) earns 20 points by registering, 30 by a sale, and exchanges 10 in a later unit of work.</summary>
        private Shop NewShop(string code, string uid)
        {
            var shop = new Shop();
            using (var context = database.NewContext())
            {
                shop.GroupId = FranchiseTests.NewGroup(context, users, "FG-" + code).Id;
                shop.OfficeId = FranchiseTests.NewOffice(context, shop.GroupId, "BO-" + code).Id;
                // The staff uid is the customer's with a 9 appended, so the two people never share
                // an identity number.
                var staff = StaffTests.NewFranchiseStaff(context, users, shop.GroupId, uid + "9");
                var product = new Product { Name = "Café", Points = 15, ForSale = true, ProductGroup = new ProductGroup { Name = "Bebidas", Description = "Bebidas" } };
                context.GetView<Product, int>().Add(product);
                // Saved first so the product has an Id for the sale detail.
                context.ApplyChanges();
                shop.EnrolledBy = users.GetUser(staff.UserId.Value).UserName;
                var customer = new CustomerService(context).AddCustomer(CustomerRegistrationTests.NewCustomerDto(uid, Cards.NewNumber(), "BO-" + code, shop.EnrolledBy), users);
                context.ApplyChanges();
                (shop.CustomerId, shop.CardId, shop.ProductId) = (customer.Id, customer.ActiveCard.Id, product.Id);
                // Two coffees at 15 points each give the customer 30 points for this sale.
                shop.SaleId = Buy(context, shop, shop.CustomerId, null, null).Id;
                // The option costs 10 points and is valid from yesterday, so an exchange made
                // today falls inside its window.
                shop.OptionId = new ExchangeOptionService(context).AddExchangeOption(new ExchangeOptionDto
                {
                    Name = "Taza " + code, Description = "Taza", Points = 10, ValidSinceDate = DateTime.Today.AddDays(-1), ValidToDate = DateTime.Today.AddDays(30),
                    Groups = new List<ExchangeOptionGroupDto>()
                }).Id;
            }
            // A fresh context reads what the first block stored rather than its tracked changes.
            using (var context = database.NewContext())
                shop.ExchangeId = new ExchangeService(context).AddExchange(new ExchangeDto
                {
                    BranchOfficeId = shop.OfficeId, CustomerId = shop.CustomerId, CustomerCardId = shop.CardId, Detail = new List<ExchangeDetailDto>(),
                    ExchangeExchangeOptions = new List<ExchangeExchangeOptionDto> { new ExchangeExchangeOptionDto { Id = Guid.NewGuid(), ExchangeOptionId = shop.OptionId } }
                }).Id;
            return shop;
        }

        /// <summary>A sale of two coffees: the customer's, or a pending holder's when <paramref name="customerId"/> is null.</summary>
        private static Sale Buy(DataContext context, Shop shop, Guid? customerId, string card, string uid)
        {
            // Without a customer id, the card id is null too, and the sale reaches the holder
            // through CardNumber and the DNI uid instead.
            return new SaleService(context).AddSale(new SaleAddDto
            {
                BranchOfficeId = shop.OfficeId, CustomerId = customerId, CustomerCardId = customerId.HasValue ? shop.CardId : (int?)null,
                CardNumber = card, CustomerUidCode = "DNI", CustomerUidSerie = uid, SalePromotions = new List<SalePromotionDto>(),
                Detail = new List<SaleDetailDto> { new SaleDetailDto { ArticleId = shop.ProductId, Amount = 2 } }
            });
        }

        /// <summary>A card holder who is not a customer yet, with a sale at the shop.</summary>
        private static Sale NewPending(DataContext context, Shop shop, string uid)
        {
            var card = Cards.NewNumber();
            // Registers the card as pending affiliation for this DNI at the shop's office before
            // the sale that refers to it.
            new CardService(context).AddCardPendingAffiliate(card, "DNI", uid, shop.OfficeId);
            return Buy(context, shop, null, card, uid);
        }

        private static int? ValueOf<TId>(IEnumerable<OneDimension<TId, int>> measure, TId id)
        {
            // Returns null when the measure has no row for the id, which is how an empty period
            // shows up, and SingleOrDefault throws if the id has more than one row. For example, a
            // PointsPerSale of [(office, 60)] yields 60 for that office and null for any other.
            return measure.Where(m => m.Id1.Equals(id)).Select(m => (int?)m.Value).SingleOrDefault();
        }

        private static string Result(ReportBase report, CodeItem attribute)
        {
            // Result values are strings, so totals are compared as text such as "60". Single
            // throws when the attribute is missing or repeated.
            return report.ResultData.Single(r => r.Key == attribute.Code).Value;
        }

        [Fact]
        public void ReportsCountCustomersPointsExchangesPendingsAndPointsDueOfWhatWasStored()
        {
            var shop = NewShop("RP1", "53000001");
            using (var context = database.NewContext())
            {
                NewPending(context, shop, "53000002");
                var registered = NewPending(context, shop, "53000003"); // a holder who registers is no longer pending
                // Registers 53000003 with the pending card's number, which leaves only 53000002
                // pending.
                new CustomerService(context).AddCustomer(CustomerRegistrationTests.NewCustomerDto("53000003", registered.SalePendingAffiliate.CardNumber, "BO-RP1", shop.EnrolledBy), users);
                context.ApplyChanges();
                var reports = new ReportService(context);

                var byOffice = Assert.Single(reports.QueryReportCountCustomerByBranchOffice(shop.GroupId, DateTime.Today, DateTime.Today));
                // Two customers today at BO-RP1: the shop's own and the holder who just
                // registered. The still-pending holder is not counted.
                Assert.Equal(("BO-RP1", 2), (byOffice.BranchOfficeCode, byOffice.Count));
                var byFranchise = reports.QueryReportCountCustomerByFranchise(DateTime.Today, DateTime.Today).Single(r => r.BranchOfficeId == shop.OfficeId);
                Assert.Equal(("FG-RP1", 2), (byFranchise.FranchiseCode, byFranchise.CountCustomers));

                var report001 = reports.GetReport001(Today, Today);
                Assert.Equal("FG-RP1", report001.Dimensions.BranchOffice.Single(b => b.BranchOfficeId == shop.OfficeId).FranchiseGroupCode);
                Assert.Equal(2, ValueOf(report001.Measures.CountCustomers, shop.OfficeId));
                // 30 comes from the shop customer's sale and 30 from the registered holder's,
                // while the 53000002 sale adds nothing.
                Assert.Equal(60, ValueOf(report001.Measures.PointsPerSale, shop.OfficeId)); // the registered holder's sale earns its points
                Assert.Equal(10, ValueOf(report001.Measures.PointsPerExchange, shop.OfficeId));

                var report002 = reports.GetReport002(Today, Today, shop.GroupId);
                Assert.Equal("Taza RP1", Assert.Single(report002.Dimensions.Exchange).ExchangeOptionName);
                var exchanges = Assert.Single(report002.Measures.CountExchanges);
                // One exchange of option Taza RP1 at this office, keyed first by office and then
                // by option.
                Assert.Equal((shop.OfficeId, shop.OptionId, 1), (exchanges.Id1, exchanges.Id2, exchanges.Value));
                Assert.Equal("1", Result(report002, CodeConst.ReportAttribute.ExchangesCountTotal));

                var report003 = reports.GetReport003(Today, Today, shop.GroupId);
                Assert.Equal(shop.OfficeId, Assert.Single(report003.Dimensions.BranchOffice).BranchOfficeId);
                // Totals for this group only: 60 sale points, and the 10 points of its single
                // exchange.
                Assert.Equal(("60", "10"), (Result(report003, CodeConst.ReportAttribute.SalesPointsTotal), Result(report003, CodeConst.ReportAttribute.ExchangePointsTotal)));

                var report004 = reports.GetReport004(shop.GroupId);
                Assert.Equal("BO-RP1", Assert.Single(report004.Dimensions.BranchOffice).BranchOfficeCode);
                // Only 53000002 is still pending, and its sale from today counts in the first
                // level.
                Assert.Equal(1, ValueOf(report004.Measures.CountLevel1Pendings, shop.OfficeId));
                Assert.Equal("1", Result(report004, CodeConst.ReportAttribute.PendingsCountTotal));
                Assert.Contains(reports.GetReport002(Today, Today, null).Measures.CountExchanges, m => m.Id1 == shop.OfficeId); // no franchise group: every group's
                Assert.Contains(reports.GetReport003(Today, Today, null).Measures.PointsPerSale, m => m.Id1 == shop.OfficeId);
                Assert.Contains(reports.GetReport004(null).Dimensions.BranchOffice, b => b.BranchOfficeId == shop.OfficeId);

                var logs = context.GetView<CustomerPointsLog, int>().GetAll().ToList();
                var report005 = reports.GetReport005();
                // GetReport005 takes no period and yields 90 dates, which the other test places as
                // today and the 89 days before.
                Assert.Equal(90, report005.Dimensions.Date.Count);
                // Logs are read from the whole shared database because this report has no group
                // scope. Today's measure must equal all points logged on today's UTC date.
                Assert.Equal(logs.Where(l => l.LogDate.UtcDateTime.Date == Today.Date).Sum(l => l.Points), ValueOf(report005.Measures.PointsDue, Today.Date));
                // The PointsDue result is the sum of every stored log, formatted with the
                // invariant culture.
                Assert.Equal(logs.Sum(l => l.Points).ToString(CultureInfo.InvariantCulture), Result(report005, CodeConst.ReportAttribute.PointsDue));
            }
        }

        [Fact]
        public void ReportsKeepToTheirPeriod()
        {
            var shop = NewShop("RP2", "53000011");
            using (var context = database.NewContext())
            {
                var pendings = new[] { "53000012", "53000013", "53000014" }.Select(uid => NewPending(context, shop, uid)).ToList();
                pendings[1].SaleDate = DateTimeOffset.UtcNow.AddDays(-4); // test data: pendings 4 and 10 days old
                pendings[2].SaleDate = DateTimeOffset.UtcNow.AddDays(-10);
                // A 7-point log dated 100 days back, well before the report 005 window.
                var oldLog = new CustomerService(context).AddCustomerPoints(shop.CustomerId, CodeConst.EventType.EarnPointsByBuying.Code, 7, DateTimeOffset.UtcNow.AddDays(-100));
                // 15 points at noon on the day 90 days ago, one day before the window's first
                // date.
                var firstDayLog = new CustomerService(context).AddCustomerPoints(shop.CustomerId, CodeConst.EventType.EarnPointsByBuying.Code, 15, Today.AddDays(-90).AddHours(12));
                // This save also stores the back-dated sale dates set above.
                context.ApplyChanges();
                var reports = new ReportService(context);
                var yesterday = Today.AddDays(-1);

                // The customer registered today, so a period of only yesterday and a period
                // starting tomorrow both find nothing.
                Assert.Empty(reports.QueryReportCountCustomerByBranchOffice(shop.GroupId, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(-1)));
                Assert.Empty(reports.QueryReportCountCustomerByBranchOffice(shop.GroupId, DateTime.Today.AddDays(1), null));
                // The franchise query still lists the office, with a count of 0, when no customer
                // falls before the end date.
                Assert.Equal(0, reports.QueryReportCountCustomerByFranchise(null, DateTime.Today.AddDays(-1)).Single(r => r.BranchOfficeId == shop.OfficeId).CountCustomers);

                var before = reports.GetReport001(yesterday.AddDays(-1), yesterday);
                Assert.Null(ValueOf(before.Measures.CountCustomers, shop.OfficeId));
                Assert.Null(ValueOf(before.Measures.PointsPerSale, shop.OfficeId));
                Assert.Null(ValueOf(before.Measures.PointsPerExchange, shop.OfficeId));
                var after = reports.GetReport001(Today.AddDays(1), Today.AddDays(1));
                Assert.Equal(1, ValueOf(after.Measures.CountCustomers, shop.OfficeId)); // customers up to the end of the period
                // Sales, unlike customers, count only within the period, so tomorrow has none.
                Assert.Null(ValueOf(after.Measures.PointsPerSale, shop.OfficeId));
                Assert.Empty(reports.GetReport002(yesterday, yesterday, shop.GroupId).Measures.CountExchanges);
                Assert.Empty(reports.GetReport003(Today.AddDays(1), Today.AddDays(1), shop.GroupId).Measures.PointsPerSale);

                var report004 = reports.GetReport004(shop.GroupId);
                // Pending sales from today, 4 days ago and 10 days ago put exactly one holder in
                // each of the three age levels.
                Assert.Equal((1, 1, 1), (ValueOf(report004.Measures.CountLevel1Pendings, shop.OfficeId), ValueOf(report004.Measures.CountLevel2Pendings, shop.OfficeId),
                                         ValueOf(report004.Measures.CountLevel3Pendings, shop.OfficeId)));

                var report005 = reports.GetReport005();
                // No date before Today minus 89 days: the 90 dates run from there to today.
                Assert.DoesNotContain(report005.Measures.PointsDue, p => p.Id1 < Today.Date.AddDays(-89));
                // Everything logged before the window starts is due to date. Logs from other tests
                // make this sum at least, rather than exactly, the two back-dated logs.
                var due = context.GetView<CustomerPointsLog, int>().GetAll().ToList().Where(l => l.LogDate < Today.AddDays(-89)).Sum(l => l.Points);
                Assert.True(due >= oldLog.Points + firstDayLog.Points); // the points of the report's first day are due before it
                Assert.Equal(due.ToString(CultureInfo.InvariantCulture), Result(report005, CodeConst.ReportAttribute.PointsDueToDate));
            }
        }

        [Fact]
        public void InvalidatedSalesAndExchangesAreLeftOut()
        {
            var shop = NewShop("RP5", "53000031");
            using (var context = database.NewContext())
            {
                Buy(context, shop, shop.CustomerId, null, null); // kept: 30 points
                // Invalidating takes the customer's DNI and the office as well as the id. It
                // cancels the shop's first 30-point sale and its only exchange.
                new SaleService(context).InvalidateSale(shop.SaleId, "DNI", "53000031", shop.OfficeId);
                new ExchangeService(context).InvalidateExchange(shop.ExchangeId, "DNI", "53000031", shop.OfficeId);
                var reports = new ReportService(context);

                var report001 = reports.GetReport001(Today, Today);
                // Only the new sale's 30 points remain. With the exchange invalidated, the office
                // has no exchange row at all, hence the null below.
                Assert.Equal(30, ValueOf(report001.Measures.PointsPerSale, shop.OfficeId));
                Assert.Null(ValueOf(report001.Measures.PointsPerExchange, shop.OfficeId));
                Assert.Equal(30, ValueOf(reports.GetReport003(Today, Today, shop.GroupId).Measures.PointsPerSale, shop.OfficeId));
                Assert.Empty(reports.GetReport002(Today, Today, shop.GroupId).Measures.CountExchanges);
            }
        }
    }
}
