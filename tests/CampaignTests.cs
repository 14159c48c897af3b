/*
 * Checks the campaign service on the shared test database. It covers promotional codes kept in the
 * campaign in force, checking them and reserving them against an identity document, the bonus paid
 * once that document's customer exists, the rule codes thrown, and trading points for chances in a
 * draw. Most tests work through several contexts in turn, so later checks read back what earlier
 * ones saved. Customers, articles and options come from the helpers of other test classes, and
 * each chances gift type made here is removed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CampaignContext;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext;
using ExchangeOption = VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext.ExchangeOption;
using VallaLio.Solution.SmartLoyalty.Service.CampaignContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    /// <summary>
    /// xUnit runs the tests of this collection one at a time with the shared Database fixture.
    /// Records saved by one test remain for the next, and CodesCampaignWith relies on that to find
    /// the codes campaign again.
    /// </summary>
    [Collection("Database")]
    public class CampaignTests
    {
        // The codes are registered in the valid campaign that comes first by name: this one.
        private const string CodesCampaign = "0 Campaña de códigos";

        private readonly Database database;
        /// <summary>
        /// xUnit builds a new test class object for each test, so each test starts with an empty
        /// in-memory user store while the database stays shared.
        /// </summary>
        private readonly InMemoryUserManagementService users = new InMemoryUserManagementService();

        public CampaignTests(Database database)
        {
            this.database = database;
        }

        /// <summary>The campaign in force for promotional codes, created once a run, with the codes given.</summary>
        private static Campaign CodesCampaignWith(DataContext context, params string[] codes)
        {
            var service = new CampaignService(context);
            // Asks for the first page of one campaign filtered by this name and adds the campaign
            // only when none comes back. It is activated now and valid from two days ago to ten
            // days ahead, which keeps it in force.
            var campaign = service.QueryCampaign(1, 1, new List<SortInfo>(), new FilterInfo { Spec = "Name", Value = CodesCampaign }).FirstOrDefault()
                ?? service.AddCampaign(new CampaignDto
                {
                    Name = CodesCampaign, Description = "Códigos de bienvenida", CreatedDate = DateTimeOffset.UtcNow,
                    ActivatedDate = DateTimeOffset.UtcNow, ValidSince = DateTimeOffset.UtcNow.AddDays(-2), ValidTo = DateTimeOffset.UtcNow.AddDays(10)
                });
            // With no codes given, the helper only looks the campaign up, as the later contexts of
            // the tests do.
            foreach (var code in codes)
                context.GetView<PromotionalCode, int>().Add(new PromotionalCode { CampaignId = campaign.Id, Code = code });
            context.ApplyChanges();
            return campaign;
        }

        /// <summary>
        /// An option of chances of a campaign, and the gift type "Chances" that names the campaign of the chances
        /// exchanged (the caller removes it after use: the gift draws of the sales read every gift type).
        /// </summary>
        private static ExchangeOption NewChancesOption(DataContext context, string tag, int amount, int points, out int giftTypeId)
        {
            // Example: tag C3, amount 10 and points 200 give article Chance C3 and campaign
            // Chances C3 with no validity dates. They also give a gift type with Percent 0 and 10
            // chances of that article, and an active option 10 Chances C3 costing 200 points for
            // the same article.
            var article = ExchangeTests.NewArticle(context, "Chance " + tag);
            var campaign = new CampaignService(context).AddCampaign(new CampaignDto { Name = "Chances " + tag, Description = "Sorteo", CreatedDate = DateTimeOffset.UtcNow });
            var giftType = new ChanceGiftType { Name = "Chances", Percent = 0, CampaignId = campaign.Id, Chance = new Chance { Amount = amount, ArticleId = article.Id } };
            context.GetView<GiftType, int>().Add(giftType);
            // Saving before giftType.Id is read lets the out parameter carry the Id the save gave
            // it.
            context.ApplyChanges();
            giftTypeId = giftType.Id;
            return ExchangeTests.NewActiveOption(context, amount + " Chances " + tag, points, article.Id);
        }

        /// <summary>
        /// Uses a context of its own, so the removal still runs after the test's context has thrown
        /// or been disposed; the tests call it from finally blocks.
        /// </summary>
        private void RemoveGiftType(int giftTypeId)
        {
            using (var context = database.NewContext())
            {
                context.GetView<GiftType, int>().Remove(giftTypeId);
                context.ApplyChanges();
            }
        }

        [Fact]
        public void CampaignWithCodesIsCreatedACodeValidatedReservedAndLookedUp()
        {
            using (var context = database.NewContext())
            {
                var service = new CampaignService(context);
                // An older campaign holds the same code, so the checks below show that a code
                // given without a campaign id resolves to the campaign in force. The helper's
                // ApplyChanges in this same context saves this code too.
                var older = service.AddCampaign(new CampaignDto { Name = "Otra C1", Description = "El mismo código", CreatedDate = DateTimeOffset.UtcNow });
                context.GetView<PromotionalCode, int>().Add(new PromotionalCode { CampaignId = older.Id, Code = "BIENVENIDA-C1" });
                var campaign = CodesCampaignWith(context, "BIENVENIDA-C1", "VERANO-C1");
                // Lower case passes, so codes are expected to match ignoring case; the overloads
                // that follow also check a document that has reserved nothing yet.
                Assert.True(service.ValidatePromotionalCode(campaign.Id, "bienvenida-c1"));
                Assert.True(service.ValidatePromotionalCode(campaign.Id, "BIENVENIDA-C1", "DNI", "35100100"));
                Assert.True(service.ValidatePromotionalCode(campaign.Id, "DNI", "35100100"));

                // The reservation names no campaign. The assertions expect it on the codes
                // campaign rather than the older one with the same code, and with no customer
                // linked yet.
                var reserved = service.AddCampaignPromotionalCode(new CampaignPromotionalCodeDto
                {
                    PromotionalCode = new PromotionalCodeDto { Code = "bienvenida-c1" }, UidCode = "DNI", UidSerie = "35100100"
                });
                Assert.Null(reserved.CustomerId);
                Assert.Equal(campaign.Id, reserved.PromotionalCode.CampaignId);
            }
            using (var context = database.NewContext())
            {
                var service = new CampaignService(context);
                // Fetches the same campaign in the new context without adding codes.
                var campaign = CodesCampaignWith(context);
                // Looked up by document alone, the reserved code comes back as stored, in upper
                // case.
                Assert.Equal("BIENVENIDA-C1", service.GetPromotionalCode("DNI", "35100100"));
                Assert.Equal("BIENVENIDA-C1", service.ValidateReservePromotionalCode("bienvenida-c1", "DNI", "35100100").Code);
                // VERANO-C1 is not reserved for this document, so the reservation check gives null
                // rather than throwing.
                Assert.Null(service.ValidateReservePromotionalCode("VERANO-C1", "DNI", "35100100"));
                var code = service.GetPromotionalCode("verano-c1");
                Assert.Equal(code.Id, service.GetPromotionalCode(campaign.Id, "VERANO-C1").Id);
                // The document type is given in lower case and is expected to match ignoring case
                // as well.
                var use = service.GetCampaignPromotionalCode(campaign.Id, "dni", "35100100");
                Assert.Equal(use.Id, service.GetCampaignPromotionalCodeByPromotionalCodeId(use.PromotionalCodeId).Id);
                // The DTO carries the code's campaign, so that navigation is loaded, while the
                // customer stays null until a bonus links one.
                var dto = use.AdaptToCampaignPromotionalCodeDto();
                Assert.Equal(CodesCampaign, dto.PromotionalCode.Campaign.Name);
                Assert.Null(dto.Customer);
                Assert.Equal(CodesCampaign, service.GetCampaign(campaign.Id).AdaptToCampaignDto().Name);
                // The ValidTo filter gets the serialized UTC time zone as its value. Among up to
                // 50 campaigns sorted by ValidTo descending, the codes campaign, valid ten more
                // days, is expected to appear.
                var inForce = service.QueryCampaign(1, 50, new List<SortInfo> { new SortInfo { Field = "ValidTo", Direction = OrderDirection.Descending } },
                                                    new FilterInfo { Spec = "ValidTo", Value = TimeZoneInfo.Utc.ToSerializedString() });
                Assert.Contains(inForce, c => c.Id == campaign.Id);
            }
        }

        [Fact]
        public void PromotionalCodeBonusIsGrantedToTheNewlyRegisteredCustomer()
        {
            Guid customerId;
            using (var context = database.NewContext())
            {
                var campaign = CodesCampaignWith(context, "AMIGO-C2");
                // The code is reserved for serie 35200200 before any customer holds it; the
                // customer created next uses that same serie and starts with 20 points.
                new CampaignService(context).AddCampaignPromotionalCode(new CampaignPromotionalCodeDto
                {
                    PromotionalCode = new PromotionalCodeDto { Code = "AMIGO-C2" }, UidCode = "DNI", UidSerie = "35200200"
                });
                customerId = ExchangeTests.NewCustomerWithPoints(context, users, "CP2", "35200200", 20).Id;
            }
            using (var context = database.NewContext())
            {
                var campaign = CodesCampaignWith(context);
                // AddBenefit is expected to return true, credit 100 points and record its note on
                // the customer's points log.
                Assert.True(new CampaignService(context).AddBenefit(campaign.Id, customerId, "DNI", "35200200", 100, "Bono amigo"));
            }
            using (var context = database.NewContext())
            {
                var customer = new CustomerService(context).GetCustomer(customerId);
                // 20 starting points plus the 100 of the bonus.
                Assert.Equal(20 + 100, customer.Points);
                Assert.Equal("Bono amigo", customer.PointsLog.Single(p => p.EventTypeCode == CodeConst.EventType.BonusByCampaignPromotionalCode.Code).Note);
                // The reservation is now linked to the customer who received the bonus.
                Assert.Equal(customerId, new CampaignService(context).GetCampaignPromotionalCode(CodesCampaignWith(context).Id, "DNI", "35200200").CustomerId);
            }
        }

        [Fact]
        public void AccumulatedChancesAreExchangedForAnOption()
        {
            Guid customerId, officeId;
            int optionId, giftTypeId;
            using (var context = database.NewContext())
            {
                var customer = ExchangeTests.NewCustomerWithPoints(context, users, "CP3", "35300300", 500);
                customerId = customer.Id;
                // The office that registered the customer serves as the office of the exchange and
                // of its invalidation.
                officeId = customer.RegisterById;
                // 10 chances for 200 points, out of the customer's 500.
                optionId = NewChancesOption(context, "C3", 10, 200, out giftTypeId).Id;
            }
            // The gift type exists from here on, so the finally block removes it whatever the
            // assertions do.
            try
            {
                int exchangeId;
                using (var context = database.NewContext())
                {
                    var service = new CampaignService(context);
                    Assert.Contains(service.GetChanceExchangeList().ToList(), o => o.Id == optionId);
                    var exchange = service.DoChancesExchange(customerId, officeId, optionId);
                    exchangeId = exchange.Id;
                    // The exchange debits the option's 200 points through its points log entry.
                    Assert.Equal(-200, exchange.PointsLog.Points);
                }
                using (var context = database.NewContext())
                {
                    Assert.Equal(10, new CampaignService(context).GetCustomerTotalChances(customerId));
                    var customer = new CustomerService(context).GetCustomer(customerId);
                    // 500 - 200 = 300.
                    Assert.Equal(300, customer.Points);
                    var chancesGiftType = context.GetView<GiftType, int>().GetFirst(g => g.Name == "Chances"); // names the campaign of the chances
                    Assert.Equal(chancesGiftType.CampaignId, customer.CustomerChances.Single().CampaignId);
                    // Invalidating the exchange with the customer's document and office is
                    // expected to undo both points and chances, which a fresh context checks next.
                    new ExchangeService(context).InvalidateExchange(exchangeId, "DNI", "35300300", officeId);
                }
                using (var context = database.NewContext())
                {
                    var customer = new CustomerService(context).GetCustomer(customerId);
                    // 300 + 200 = 500: the points come back.
                    Assert.Equal(500, customer.Points);
                    // The chance record stays but is marked invalidated.
                    Assert.NotNull(customer.CustomerChances.Single().InvalidatedDate);
                    Assert.Equal(0, new CampaignService(context).GetCustomerTotalChances(customerId)); // the chances taken back no longer count
                }
            }
            finally
            {
                RemoveGiftType(giftTypeId);
            }
        }

        [Fact]
        public void ChancesAreNotGivenToAMinorNorBeyondTheLimit()
        {
            Guid minorId, adultId, officeId;
            int optionId, giftTypeId;
            using (var context = database.NewContext())
            {
                var adult = ExchangeTests.NewCustomerWithPoints(context, users, "CP4", "35400400", 500);
                adultId = adult.Id;
                officeId = adult.RegisterById;
                // Staff of the adult's franchise group registers the minor, and the registration
                // names that staff member's user name.
                var staff = StaffTests.NewFranchiseStaff(context, users, adult.RegisterBy.FranchiseGroupId, "25400401");
                var minorDto = CustomerRegistrationTests.NewCustomerDto("45400401", Cards.NewNumber(), "BO-CP4", users.GetUser(staff.UserId.Value).UserName);
                // Born fifteen years ago today, this customer is expected to count as a minor for
                // the chance rules.
                minorDto.Person.BirthDate = DateTime.Today.AddYears(-15);
                var service = new CustomerService(context);
                minorId = service.AddCustomer(minorDto, users).Id;
                // Saves the minor before points are added to it by id.
                context.ApplyChanges();
                service.AddCustomerPoints(minorId, CodeConst.EventType.GiftToCustomer.Code, 480);
                // 40000 chances for 100 points. A second exchange would take the adult to 80000,
                // which the test expects to exceed the limit.
                optionId = NewChancesOption(context, "C4", 40000, 100, out giftTypeId).Id;
            }
            try
            {
                using (var context = database.NewContext())
                {
                    var service = new CampaignService(context);
                    var minorExchange = service.DoChancesExchange(minorId, officeId, optionId);
                    // A minor's exchange is expected to yield no chance lines.
                    Assert.Empty(minorExchange.Detail);
                    service.DoChancesExchange(adultId, officeId, optionId);
                }
                using (var context = database.NewContext())
                {
                    var service = new CampaignService(context);
                    Assert.Equal(0, service.GetCustomerTotalChances(minorId));
                    Assert.Equal(40000, service.GetCustomerTotalChances(adultId));
                    // Past the limit no chance is given, yet the 100 points are still debited.
                    var overLimit = service.DoChancesExchange(adultId, officeId, optionId);
                    Assert.Empty(overLimit.Detail);
                    Assert.Equal(-100, overLimit.PointsLog.Points);
                }
                using (var context = database.NewContext())
                    Assert.Equal(40000, new CampaignService(context).GetCustomerTotalChances(adultId));
            }
            finally
            {
                RemoveGiftType(giftTypeId);
            }
        }

        [Fact]
        public void PromotionalCodeRulesAnswerWithTheirCodes()
        {
            using (var context = database.NewContext())
            {
                var service = new CampaignService(context);
                var campaign = CodesCampaignWith(context, "UNO-C5", "DOS-C5", "TRES-C5");
                var other = service.AddCampaign(new CampaignDto { Name = "Otra C5", Description = "Sin códigos", CreatedDate = DateTimeOffset.UtcNow });
                // Builds a reservation of one code for one DNI serie, which the rule checks below
                // need several times.
                Func<string, string, CampaignPromotionalCodeDto> use = (code, uidSerie) =>
                    new CampaignPromotionalCodeDto { PromotionalCode = new PromotionalCodeDto { Code = code }, UidCode = "DNI", UidSerie = uidSerie };

                // An unknown code is refused with PromotionalCodeInvalid.
                Assert.Equal(BusinessRulesCode.PromotionalCodeInvalid.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ValidatePromotionalCode(campaign.Id, "NINGUNO-C5")).Code);
                // Before this document has reserved any code, AddBenefit is expected to fail with
                // CustomerUsedPromotionalCode.
                Assert.Equal(BusinessRulesCode.CustomerUsedPromotionalCode.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddBenefit(campaign.Id, Guid.NewGuid(), "DNI", "35500500", 100, "Bono")).Code);

                // From here serie 35500500 holds UNO-C5.
                service.AddCampaignPromotionalCode(use("UNO-C5", "35500500"));
                // The code now taken is refused, in any case, with PromotionalCodeUsed.
                Assert.Equal(BusinessRulesCode.PromotionalCodeUsed.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ValidatePromotionalCode(campaign.Id, "uno-c5")).Code);
                // The document already holds a code, so it may not take a second one, and the
                // document-only check refuses it too.
                Assert.Equal(BusinessRulesCode.CustomerUsedPromotionalCode.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ValidatePromotionalCode(campaign.Id, "DOS-C5", "DNI", "35500500")).Code);
                Assert.Equal(BusinessRulesCode.CustomerUsedPromotionalCode.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ValidatePromotionalCode(campaign.Id, "DNI", "35500500")).Code);

                var customerId = ExchangeTests.NewCustomerWithPoints(context, users, "CP5", "35500500", 20).Id;
                // Granting the benefit moves the answer for this document from
                // CustomerUsedPromotionalCode to CustomerExceedsPromotionalCodes.
                service.AddBenefit(campaign.Id, customerId, "DNI", "35500500", 50, "Bono");
                Assert.Equal(BusinessRulesCode.CustomerExceedsPromotionalCodes.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ValidatePromotionalCode(campaign.Id, "DNI", "35500500")).Code);
                // The same answer comes when the check goes by customer id with a code still free.
                Assert.Equal(BusinessRulesCode.CustomerExceedsPromotionalCodes.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ValidatePromotionalCode(campaign.Id, "TRES-C5", customerId)).Code);
                // In the other campaign, which has no codes, this customer id fails with
                // CustomerUsedPromotionalCode.
                Assert.Equal(BusinessRulesCode.CustomerUsedPromotionalCode.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ValidatePromotionalCode(other.Id, customerId)).Code);
                // A customer id that no one holds may still take TRES-C5.
                Assert.True(service.ValidatePromotionalCode(campaign.Id, "TRES-C5", Guid.NewGuid()));

                // With no campaign in force, no code is taken (the change is rolled back).
                using (var transaction = context.Database.BeginTransaction())
                {
                    // Raw SQL clears ActivatedDate on every campaign row, the codes campaign
                    // included, outside the change tracker. The reservation that follows is then
                    // expected to fail with CampaignNotActive.
                    context.Database.ExecuteSqlRaw("UPDATE Campaign SET ActivatedDate = NULL");
                    Assert.Equal(BusinessRulesCode.CampaignNotActive.Code,
                        Assert.Throws<BusinessRulesException>(() => service.AddCampaignPromotionalCode(use("TRES-C5", "35500502"))).Code);
                    transaction.Rollback();
                }
            }
        }
    }
}
