/*
 * Integration tests of the sale service against a shared database. They cover adding sales for a
 * customer's card or for a card still pending affiliation, earning and reversing points, gifts
 * drawn from a campaign, the rules that refuse a sale or its invalidation, paged sale queries and
 * the mapping of point-of-sale article references. Each test builds its own branch office,
 * customer, products and promotions through helpers here and in sibling test classes. It then
 * calls SaleService or CampaignService and checks both the returned entities and rows reloaded
 * through a fresh DataContext. Office codes (V1 to V8) and UID series (510000xx) differ per test
 * so each test's rows stay apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CampaignContext;
using VallaLio.Solution.SmartLoyalty.Domain.CardContext;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Domain.PromotionContext;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Service.SaleContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    /// <summary>
    /// The xUnit collection shares one Database fixture with the other test classes in the
    /// "Database" collection, and xUnit runs the tests of one collection one after another rather
    /// than in parallel.
    /// </summary>
    [Collection("Database")]
    public class SaleTests
    {
        private readonly Database database;
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test starts with its
        /// own empty in-memory login store.
        /// </summary>
        private readonly InMemoryUserManagementService users = new InMemoryUserManagementService();

        public SaleTests(Database database)
        {
            this.database = database;
        }

        /// <summary>A branch office "BO-Vn" of a new group, with a staff member who enrols customers there.</summary>
        private BranchOffice NewOffice(DataContext context, string code, out string enrolledBy)
        {
            var group = FranchiseTests.NewGroup(context, users, "FG-" + code);
            var office = FranchiseTests.NewOffice(context, group.Id, code);
            // The staff UID series is "2400000" plus the last character of the office code, e.g.
            // "BO-V1" gives "24000001", so each office's staff member has a distinct series.
            var staff = StaffTests.NewFranchiseStaff(context, users, group.Id, "2400000" + code.Last());
            enrolledBy = users.GetUser(staff.UserId.Value).UserName;
            return office;
        }

        /// <summary>
        /// Registers a customer enrolled at the given office with UID "DNI"/uidSerie; a fresh card
        /// number is generated unless one is passed, which lets a pending card be taken over by the
        /// new customer.
        /// </summary>
        private Customer NewCustomer(DataContext context, string officeCode, string enrolledBy, string uidSerie, string card = null)
        {
            return new CustomerService(context).AddCustomer(CustomerRegistrationTests.NewCustomerDto(uidSerie, card ?? Cards.NewNumber(), officeCode, enrolledBy), users);
        }

        internal static Promotion NewPromotion(DataContext context, string name, int points)
        {
            // The promotion is activated now and valid from yesterday to tomorrow, so sales made
            // during the test fall inside its validity.
            var promotion = new Promotion
            {
                Name = name, Description = name, Points = points, CreatedDate = DateTimeOffset.UtcNow, ActivatedDate = DateTimeOffset.UtcNow,
                ValidSinceDate = DateTime.UtcNow.Date.AddDays(-1), ValidToDate = DateTime.UtcNow.Date.AddDays(1), ValidToMinute = 1439
            };
            context.GetView<Promotion, int>().Add(promotion);
            context.ApplyChanges();
            return promotion;
        }

        [Fact]
        public void SaleForACustomersCardEarnsThePointsOfItsProductsAndPromotions()
        {
            // Ids are copied out of the first context so the second context can reload the same
            // rows from the database instead of reusing tracked entities.
            int saleId, customerPromotionId;
            Guid customerId;
            using (var context = database.NewContext())
            {
                var office = NewOffice(context, "BO-V1", out var enrolledBy);
                var customer = NewCustomer(context, "BO-V1", enrolledBy, "51000001");
                customerId = customer.Id;
                var coffee = ProductTests.NewProduct(context, "Café V1", 10);
                var cake = ProductTests.NewProduct(context, "Torta V1", 7);
                var promotion = NewPromotion(context, "Desayuno V1", 25);
                // A promotion the customer has won and not yet used; the sale below consumes it.
                var won = new CustomerPromotion { CustomerId = customer.Id, PromotionId = promotion.Id, ActivatedDate = DateTimeOffset.UtcNow };
                context.GetView<CustomerPromotion, int>().Add(won);
                context.ApplyChanges();
                customerPromotionId = won.Id;

                // Each SaleDetailDto refers to a sale promotion by the Guid of a SalePromotionDto;
                // "unknown" is paired with promotion id -5, which matches no promotion.
                var inPromotion = Guid.NewGuid();
                var unknown = Guid.NewGuid();
                var sale = new SaleService(context).AddSale(new SaleAddDto
                {
                    BranchOfficeId = office.Id, CustomerId = customer.Id, CustomerCardId = customer.ActiveCard.Id, PaymentTypeCode = "Cash",
                    Detail = new List<SaleDetailDto>
                    {
                        new SaleDetailDto { ArticleId = coffee.Id, Amount = 3 },
                        new SaleDetailDto { ArticleId = cake.Id, Amount = 1, SalePromotionId = inPromotion },
                        new SaleDetailDto { ArticleId = cake.Id, Amount = 2, SalePromotionId = unknown }
                    },
                    SalePromotions = new List<SalePromotionDto> { new SalePromotionDto { Id = inPromotion, PromotionId = promotion.Id }, new SalePromotionDto { Id = unknown, PromotionId = -5 } }
                });
                saleId = sale.Id;
                // Coffee 3 × 10 = 30, plus 25 for the promotion of the cake line linked to it,
                // plus the unknown-promotion cake line counted as plain products 2 × 7 = 14, for
                // 69; the one cake under the promotion earns no product points of its own.
                Assert.Equal(3 * 10 + 25 + 2 * 7, sale.PointsLog.Points);
            }
            using (var context = database.NewContext())
            {
                var sale = context.GetView<Sale, int>().Get(saleId);
                Assert.Equal(CodeConst.EventType.EarnPointsByBuying.Code, sale.PointsLog.EventTypeCode);
                Assert.Equal(customerId, sale.CustomerId);
                // Only the sale promotion whose PromotionId exists is stored; the one with -5 is
                // dropped.
                Assert.Single(sale.SalePromotions);
                // The coffee line and the cake line that pointed at the dropped promotion both end
                // up with no SalePromotionId.
                Assert.Equal(2, sale.Detail.Count(d => d.SalePromotionId == null));
                // Using the promotion stamps the customer's won CustomerPromotion with the sale's
                // id.
                Assert.Equal(saleId, context.GetView<CustomerPromotion, int>().Get(customerPromotionId).SaleId);
                // The expected total is the 69 points of the sale on top of the 20 points the
                // customer holds after registration.
                Assert.Equal(20 + 3 * 10 + 25 + 2 * 7, new CustomerService(context).GetCustomer(customerId).Points);
            }
        }

        /// <summary>
        /// Builds a one-line sale on the customer's active card with no payment type, pairing each
        /// given promotion with a new Guid; no detail line refers to those promotions.
        /// </summary>
        private Sale Buy(DataContext context, Guid officeId, Customer customer, Product product, int amount, params Promotion[] promotions)
        {
            var salePromotions = promotions.Select(p => new SalePromotionDto { Id = Guid.NewGuid(), PromotionId = p.Id }).ToList();
            return new SaleService(context).AddSale(new SaleAddDto
            {
                BranchOfficeId = officeId, CustomerId = customer.Id, CustomerCardId = customer.ActiveCard.Id,
                Detail = new List<SaleDetailDto> { new SaleDetailDto { ArticleId = product.Id, Amount = amount } }, SalePromotions = salePromotions
            });
        }

        [Fact]
        public void InvalidatedSaleReversesItsPointsGiftChanceAndPromotions()
        {
            int promoSaleId, chanceSaleId, promoGiftId, chanceGiftId, wonPromotionId, customerChanceId, usedPromotionId;
            Guid customerId, officeId;
            using (var context = database.NewContext())
            {
                var office = NewOffice(context, "BO-V2", out var enrolledBy);
                officeId = office.Id;
                var customer = NewCustomer(context, "BO-V2", enrolledBy, "51000002");
                customerId = customer.Id;
                var coffee = ProductTests.NewProduct(context, "Café V2", 10, 250);
                var promotion = NewPromotion(context, "Desayuno V2", 25);
                // This won promotion is consumed by promoSale below and must be released again
                // when that sale is invalidated.
                var used = new CustomerPromotion { CustomerId = customer.Id, PromotionId = promotion.Id, ActivatedDate = DateTimeOffset.UtcNow };
                context.GetView<CustomerPromotion, int>().Add(used);
                context.ApplyChanges();
                usedPromotionId = used.Id;

                var campaign = new Campaign { Name = "Campaña V2", Description = "regalos", CreatedDate = DateTimeOffset.UtcNow, ActivatedDate = DateTimeOffset.UtcNow };
                var chance = new Chance { Amount = 1, ArticleId = coffee.Id };
                // The promotion gift type has Percent 100 and the chance type 0, which is what the
                // test relies on for GetUnassignedPromotionGift to hand back a promotion gift.
                var promotionType = new PromotionGiftType { Name = "promo V2", Percent = 100, PromotionId = promotion.Id };
                var chanceType = new ChanceGiftType { Name = "chance V2", Percent = 0, Chance = chance };
                context.GetView<Campaign, int>().Add(campaign);
                context.ApplyChanges();
                // The campaign must be saved first so its generated id exists before the two gift
                // types are linked to it.
                promotionType.CampaignId = chanceType.CampaignId = campaign.Id;
                context.GetView<GiftType, int>().Add(promotionType);
                context.GetView<GiftType, int>().Add(chanceType);
                context.ApplyChanges();

                var campaigns = new CampaignService(context);
                var promoSale = Buy(context, office.Id, customer, coffee, 2, promotion);
                promoSaleId = promoSale.Id;
                // The promotion gift is assigned to promoSale; assigning it creates the
                // CustomerPromotion read on the next lines.
                var promoGift = campaigns.GetUnassignedPromotionGift();
                campaigns.AssignGift(promoGift, promoSale);
                promoGiftId = promoGift.Id;
                wonPromotionId = promoGift.CustomerPromotionId.Value;

                var chanceSale = Buy(context, office.Id, customer, coffee, 1);
                chanceSaleId = chanceSale.Id;
                // The chance gift is built by hand, bound to the chance type and chance above, and
                // assignment creates a CustomerChance for the sale's customer.
                var chanceGift = new ChanceGift { GiftType = chanceType, GiftTypeId = chanceType.Id, ChanceId = chance.Id, AssignedDate = DateTimeOffset.UtcNow };
                campaigns.AssignGift(chanceGift, chanceSale);
                chanceGiftId = chanceGift.Id;
                customerChanceId = chanceGift.CustomerChanceId.Value;
            }
            using (var context = database.NewContext())
            {
                var service = new SaleService(context);
                // The UID code is given as "dni" here and "DNI" below, and both are accepted, so
                // the customer match ignores case.
                var sale = service.InvalidateSale(promoSaleId, "dni", "51000002", officeId);
                // promoSale earned 2 × 10 = 20 for its coffees plus 25 for the promotion, so its
                // invalidation logs -45.
                Assert.Equal(-(20 + 25), sale.InvalidatedPointsLog.Points);
                Assert.Equal(CodeConst.EventType.RemovePointsBySaleInvalidation.Code, sale.InvalidatedPointsLog.EventTypeCode);
                service.InvalidateSale(chanceSaleId, "DNI", "51000002", officeId);
            }
            using (var context = database.NewContext())
            {
                var campaigns = new CampaignService(context);
                Assert.NotNull(campaigns.GetPromotionGiftById(promoGiftId).InvalidatedDate);
                Assert.NotNull(context.GetView<CustomerPromotion, int>().Get(wonPromotionId).DeactivatedDate);
                // Invalidating promoSale clears the SaleId of the promotion it consumed, so that
                // promotion can be used again.
                Assert.Null(context.GetView<CustomerPromotion, int>().Get(usedPromotionId).SaleId);
                Assert.NotNull(campaigns.GetChanceGiftById(chanceGiftId).InvalidatedDate);
                Assert.NotNull(context.GetView<CustomerChance, int>().Get(customerChanceId).InvalidatedDate);
                // Both sales' points are reversed (45 and 10), leaving only the 20 points of
                // registration.
                Assert.Equal(20, new CustomerService(context).GetCustomer(customerId).Points);
            }
        }

        /// <summary>
        /// Runs the call and returns the code of the BusinessRulesException it throws;
        /// Assert.Throws fails the test if no exception, or one of another type, is thrown.
        /// </summary>
        private static string Code(Action call)
        {
            return Assert.Throws<BusinessRulesException>(call).Code;
        }

        [Fact]
        public void SaleRulesAnswerWithTheirErrors()
        {
            using (var context = database.NewContext())
            {
                var office = NewOffice(context, "BO-V3", out var enrolledBy);
                var customer = NewCustomer(context, "BO-V3", enrolledBy, "51000003");
                var other = NewCustomer(context, "BO-V3", enrolledBy, "51000004");
                var coffee = ProductTests.NewProduct(context, "Café V3", 10);
                var service = new SaleService(context);
                // Builds a one-coffee sale for any mix of customer id, card id and card number,
                // always with the UID "DNI"/"51000009", which belongs to neither customer of this
                // block.
                Func<Guid?, int?, string, SaleAddDto> sale = (customerId, cardId, cardNumber) => new SaleAddDto
                {
                    BranchOfficeId = office.Id, CustomerId = customerId, CustomerCardId = cardId, CardNumber = cardNumber, CustomerUidCode = "DNI", CustomerUidSerie = "51000009",
                    Detail = new List<SaleDetailDto> { new SaleDetailDto { ArticleId = coffee.Id, Amount = 1 } }, SalePromotions = new List<SalePromotionDto>()
                };

                // Card id -1 matches no card.
                Assert.Equal(BusinessRulesCode.CardNotExists.Code, Code(() => service.AddSale(sale(customer.Id, -1, null))));
                // A card id belonging to "other" does not match customer.Id.
                Assert.Equal(BusinessRulesCode.CustomerIdAndCardNumberNotCompatible.Code, Code(() => service.AddSale(sale(customer.Id, other.ActiveCard.Id, null))));
                Assert.Equal(BusinessRulesCode.CustomerIdAndCardNumberNotCompatible.Code, Code(() => service.AddSale(sale(customer.Id, null, other.ActiveCard.Card.Number))));
                // With only a card number, the service resolves it to the customer's own card id.
                Assert.Equal(customer.ActiveCard.Id, service.AddSale(sale(customer.Id, null, customer.ActiveCard.Card.Number)).CustomerCardId);

                // The holder of a card that is not yet a customer.
                var card = Cards.NewNumber();
                // Without a customer id the card number is checked first; this fixed number fails
                // that check, while numbers from Cards.NewNumber() pass it.
                Assert.Equal(BusinessRulesCode.InvalidCardNumber.Code, Code(() => service.AddSale(sale(null, null, "6042000000000001"))));
                // A valid number that has no pending affiliation recorded cannot take a sale
                // without a customer.
                Assert.Equal(BusinessRulesCode.PendingNotGenerated.Code, Code(() => service.AddSale(sale(null, null, card))));
                new CardService(context).AddCardPendingAffiliate(card, "DNI", "51000008", office.Id);
                // The pending card is registered for UID series "51000008", but the sale carries
                // "51000009", so holder and card do not match.
                Assert.Equal(BusinessRulesCode.CustomerIdAndCardNumberNotCompatible.Code, Code(() => service.AddSale(sale(null, null, card))));
            }
            int saleId, sale2Id, oldSaleId, pendingSaleId;
            Guid officeId;
            using (var context = database.NewContext())
            {
                var office = NewOffice(context, "BO-V4", out var enrolledBy);
                officeId = office.Id;
                var customer = NewCustomer(context, "BO-V4", enrolledBy, "51000005");
                var coffee = ProductTests.NewProduct(context, "Café V4", 10);
                saleId = Buy(context, office.Id, customer, coffee, 1).Id;
                sale2Id = Buy(context, office.Id, customer, coffee, 1).Id;
                var old = Buy(context, office.Id, customer, coffee, 1);
                // Moving the sale 25 hours into the past puts it outside the period in which
                // invalidation is allowed, while the other two sales stay inside it.
                old.SaleDate = old.SaleDate.AddHours(-25);
                context.ApplyChanges();
                oldSaleId = old.Id;

                var card = Cards.NewNumber();
                new CardService(context).AddCardPendingAffiliate(card, "DNI", "51000006", office.Id);
                // A sale made on a pending card by its holder, with no customer; its invalidation
                // is checked below.
                pendingSaleId = new SaleService(context).AddSale(new SaleAddDto
                {
                    BranchOfficeId = office.Id, CardNumber = card, CustomerUidCode = "DNI", CustomerUidSerie = "51000006",
                    Detail = new List<SaleDetailDto> { new SaleDetailDto { ArticleId = coffee.Id, Amount = 3 } }, SalePromotions = new List<SalePromotionDto>()
                }).Id;
            }
            using (var context = database.NewContext())
            {
                var service = new SaleService(context);
                // Each call below trips one rule: an unknown sale id, an unknown branch office, a
                // UID that is not the sale's customer, a sale too old, and a pending-card sale
                // with a UID other than its holder's.
                Assert.Equal(BusinessRulesCode.SaleNotValid.Code, Code(() => service.InvalidateSale(-1, "DNI", "51000005", officeId)));
                Assert.Equal(BusinessRulesCode.BranchOfficeNotValid.Code, Code(() => service.InvalidateSale(saleId, "DNI", "51000005", Guid.NewGuid())));
                Assert.Equal(BusinessRulesCode.CustomerNotValid.Code, Code(() => service.InvalidateSale(saleId, "DNI", "51000006", officeId)));
                Assert.Equal(BusinessRulesCode.InvalidatingOperationOutOfDate.Code, Code(() => service.InvalidateSale(oldSaleId, "DNI", "51000005", officeId)));
                Assert.Equal(BusinessRulesCode.CustomerNotValid.Code, Code(() => service.InvalidateSale(pendingSaleId, "DNI", "51000005", officeId)));
                // The holder's own UID is accepted for a pending-card sale.
                service.InvalidateSale(pendingSaleId, "DNI", "51000006", officeId);
            }
            using (var context = database.NewContext())
            {
                var service = new SaleService(context);
                // Invalidating a pending-card sale marks its SalePendingAffiliate record rather
                // than writing a points log.
                Assert.NotNull(context.GetView<Sale, int>().Get(pendingSaleId).SalePendingAffiliate.InvalidatedDate);
                var sale = service.InvalidateSale(saleId, "DNI", "51000005", officeId);
                // The sale earned one coffee at 10 points, so its reversal logs -10.
                Assert.Equal(-10, sale.InvalidatedPointsLog.Points);
                Assert.Equal(BusinessRulesCode.InvalidateOfInvalidatedOperation.Code, Code(() => service.InvalidateSale(saleId, "DNI", "51000005", officeId)));
                // The customer holds 20 + 3 × 10 - 10 = 40; taking 35 leaves 5, and the assertion
                // checks that.
                new CustomerService(context).AddCustomerPoints(sale.CustomerId.Value, CodeConst.EventType.DiscountPointsByExchange.Code, -35);
                Assert.Equal(5, new CustomerService(context).GetCustomer(sale.CustomerId.Value).Points);
                // Invalidating sale2 would take back 10 points from a balance of 5, so it is
                // refused.
                Assert.Equal(BusinessRulesCode.CustomerPointsNotEnoughForInvalidateSale.Code, Code(() => service.InvalidateSale(sale2Id, "DNI", "51000005", officeId)));
            }
        }

        [Fact]
        public void PostSaleGiftIsDrawnFromTheCampaignConfigurationAndKeepsTheSaleFromInvalidation()
        {
            using (var context = database.NewContext())
            {
                // A branch office in a city of a state: the state is where secondary gifts are drawn.
                var state = new Location { Name = "Córdoba V5", Code = "CBA-V5", LocationTypeCode = CodeConst.LocationType.State.Code };
                // Only the city is added to the view; the state is saved with it through
                // ParentLocation, and state.Id is used for the secondary gift below.
                var city = new Location { Name = "Villa María V5", Code = "VM-V5", LocationTypeCode = CodeConst.LocationType.City.Code, ParentLocation = state };
                context.GetView<Location, int>().Add(city);
                context.ApplyChanges();
                var group = FranchiseTests.NewGroup(context, users, "FG-BO-V5");
                // The office is added through FranchiseService directly so that its address lies
                // in the city, whose parent is the state.
                var office = new FranchiseService(context).AddBranchOffice(new BranchOfficeDto
                {
                    Code = "BO-V5", Name = "sucursal V5", FranchiseGroupId = group.Id, Phones = new List<PhoneDto>(),
                    Address = new AddressDto { Street = "belgrano", StreetNumber = "5", LocationId = city.Id }
                });
                var staff = StaffTests.NewFranchiseStaff(context, users, group.Id, "25000005");
                var customer = NewCustomer(context, "BO-V5", users.GetUser(staff.UserId.Value).UserName, "51000010");
                var coffee = ProductTests.NewProduct(context, "Café V5", 10, 250);
                var promotion = NewPromotion(context, "Merienda V5", 30);

                var campaign = new Campaign { Name = "Campaña V5", Description = "regalos", CreatedDate = DateTimeOffset.UtcNow, ActivatedDate = DateTimeOffset.UtcNow };
                context.GetView<Campaign, int>().Add(campaign);
                context.ApplyChanges();
                context.GetView<GiftType, int>().Add(new PromotionGiftType { Name = "promo V5", Percent = 100, PromotionId = promotion.Id, CampaignId = campaign.Id });
                context.GetView<GiftType, int>().Add(new ChanceGiftType { Name = "chance V5", Percent = 0, Chance = new Chance { Amount = 1, ArticleId = coffee.Id }, CampaignId = campaign.Id });
                // The secondary gift is tied to the state, the parent location of the office's
                // city.
                var secondary = new SecondaryGift { LocationId = state.Id, CampaignId = campaign.Id };
                context.GetView<SecondaryGift, int>().Add(secondary);
                context.ApplyChanges();

                var service = new SaleService(context);
                var campaigns = new CampaignService(context);
                var first = Buy(context, office.Id, customer, coffee, 1);

                // The gift draw of the sale is closed outside its 2016-05-09..2016-06-27 window.
                Assert.Null(service.GetSaleGift(first.Id));

                // The campaign's draw, as GetSaleGift makes it: a promotion gift, valid for a week, used by the next sale.
                Assert.NotNull(campaigns.GetAnyUnassignedGift(first));
                var gift = campaigns.GetUnassignedPromotionGift();
                Assert.NotNull(gift);
                campaigns.AssignGift(gift, first);
                var won = ((PromotionGift)campaigns.GetGiftBySale(first.Id)).CustomerPromotion;
                Assert.Equal(customer.Id, won.CustomerId);
                // The won promotion's ValidSinceDate and ValidToDate are seven days apart.
                Assert.Equal(7, (won.ValidToDate.Value - won.ValidSinceDate.Value).Days);
                // The second sale carries the gift's promotion, which consumes the won
                // CustomerPromotion and stamps it with this sale's id.
                var second = Buy(context, office.Id, customer, coffee, 1, gift.Promotion);
                Assert.Equal(second.Id, context.GetView<CustomerPromotion, int>().Get(won.Id).SaleId);
                // A sale whose gift promotion has already been consumed by a later sale cannot be
                // invalidated.
                Assert.Equal(BusinessRulesCode.CustomerConsumedPromotion.Code, Code(() => service.InvalidateSale(first.Id, "DNI", "51000010", office.Id)));

                // The SQL of the sale count and of the secondary gift, as GetSaleGift sends it.
                Assert.Equal(2, context.ExecuteQuery<Result045, Query045>(customer.Id.ToString()).First().SalesQuantity);
                var third = Buy(context, office.Id, customer, coffee, 1);
                // Query048 takes the state id (the parent of the office's city), a sale id and the
                // customer id; for the third sale it returns the state's secondary gift.
                var result = context.ExecuteQuery<Result048, Query048>(third.BranchOffice.Address.Location.ParentLocationId, third.Id, third.Customer.Id).First();
                Assert.Equal(secondary.Id, result.GiftId);
                // Asked with the second sale's id instead, the same query returns no gift.
                Assert.Null(context.ExecuteQuery<Result048, Query048>(third.BranchOffice.Address.Location.ParentLocationId, second.Id, third.Customer.Id).First().GiftId);
                // The third sale cannot be invalidated; the service answers with the
                // secondary-gift rule.
                Assert.Equal(BusinessRulesCode.CustomerobtainedSecondaryGift.Code, Code(() => service.InvalidateSale(third.Id, "DNI", "51000010", office.Id)));
            }
        }

        [Fact]
        public void PendingHoldersSalePassesToTheCustomerWhoseNextSaleClosesTheCardsPendingAffiliation()
        {
            using (var context = database.NewContext())
            {
                var office = NewOffice(context, "BO-V6", out var enrolledBy);
                var coffee = ProductTests.NewProduct(context, "Café V6", 10);
                var card = Cards.NewNumber();
                // The card is recorded as pending affiliation for UID "DNI"/"51000011", so a sale
                // by that holder on that card needs no customer.
                var pending = new CardService(context).AddCardPendingAffiliate(card, "DNI", "51000011", office.Id);
                var service = new SaleService(context);
                var sale = service.AddSale(new SaleAddDto
                {
                    BranchOfficeId = office.Id, CardNumber = card, CustomerUidCode = "DNI", CustomerUidSerie = "51000011",
                    Detail = new List<SaleDetailDto> { new SaleDetailDto { ArticleId = coffee.Id, Amount = 3 } }, SalePromotions = new List<SalePromotionDto>()
                });
                // With no customer, no points log is written; the 3 × 10 = 30 points are kept on
                // the SalePendingAffiliate record with the pending card and its number.
                Assert.Null(sale.CustomerId);
                Assert.Null(sale.PointsLog);
                Assert.Equal(new object[] { 30, pending.Id, card }, new object[] { sale.SalePendingAffiliate.Points, sale.SalePendingAffiliate.CardPendingAffiliate.Id, sale.SalePendingAffiliate.CardNumber });

                var annulled = service.AddSale(new SaleAddDto
                {
                    BranchOfficeId = office.Id, CardNumber = card, CustomerUidCode = "DNI", CustomerUidSerie = "51000011",
                    Detail = new List<SaleDetailDto> { new SaleDetailDto { ArticleId = coffee.Id, Amount = 1 } }, SalePromotions = new List<SalePromotionDto>()
                });
                // The second pending sale (1 coffee) is invalidated before the holder becomes a
                // customer.
                service.InvalidateSale(annulled.Id, "DNI", "51000011", office.Id);

                // Registering the holder with the same UID and card turns the pending sales into
                // the new customer's sales.
                var customer = NewCustomer(context, "BO-V6", enrolledBy, "51000011", card);
                context.ApplyChanges();
                Assert.Equal(customer.Id, context.GetView<Sale, int>().Get(sale.Id).CustomerId);
                // The invalidated pending sale now carries a points log of -10, reversing its 10
                // points on the customer's balance.
                Assert.Equal(-10, context.GetView<Sale, int>().Get(annulled.Id).InvalidatedPointsLog.Points);
                // Registration alone does not yet link the pending affiliation to the customer's
                // card.
                Assert.Null(context.GetView<CardPendingAffiliate, int>().Query(p => p.Id == pending.Id).Select(p => p.CustomerCardId).Single());

                // The customer's next sale on the card closes the pending affiliation by setting
                // its CustomerCardId.
                Buy(context, office.Id, customer, coffee, 1);
                Assert.Equal(customer.ActiveCard.Id, context.GetView<CardPendingAffiliate, int>().Query(p => p.Id == pending.Id).Select(p => p.CustomerCardId).Single());
                // 20 for registration, 30 from the first pending sale, 10 and -10 for the
                // invalidated one, and 10 for the new sale give 60.
                Assert.Equal(20 + 30 + 10 - 10 + 10, new CustomerService(context).GetCustomer(customer.Id).Points);
            }
        }

        [Fact]
        public void SalesArePagedAndFilteredAndAPromotionsSalesCountedWithinItsValidity()
        {
            using (var context = database.NewContext())
            {
                var office = NewOffice(context, "BO-V7", out var enrolledBy);
                var customer = NewCustomer(context, "BO-V7", enrolledBy, "51000012");
                var coffee = ProductTests.NewProduct(context, "Café V7", 10);
                var current = NewPromotion(context, "Vigente V7", 5);
                var expired = NewPromotion(context, "Vencida V7", 5);
                // The "expired" promotion is moved to a validity that ended three days ago, after
                // it was created valid.
                expired.ValidSinceDate = DateTime.UtcNow.Date.AddDays(-10);
                expired.ValidToDate = DateTime.UtcNow.Date.AddDays(-3);
                context.ApplyChanges();
                var first = Buy(context, office.Id, customer, coffee, 1, current);
                // The second sale carries both promotions, 2 coffees; the third sale, 3 coffees,
                // is invalidated below.
                var second = Buy(context, office.Id, customer, coffee, 2, current, expired);
                var invalidated = Buy(context, office.Id, customer, coffee, 3, current);
                var service = new SaleService(context);
                service.InvalidateSale(invalidated.Id, "DNI", "51000012", office.Id);

                var byDate = new List<SortInfo> { new SortInfo { Field = "SaleDate", Direction = OrderDirection.Descending } };
                // Runs QuerySale with one filter and sorting by SaleDate descending, returning
                // just the sale ids of the given page.
                Func<string, string, int, int, IEnumerable<int>> query = (spec, value, page, size) =>
                    service.QuerySale(page, size, byDate, new List<FilterInfo> { new FilterInfo { Spec = spec, Value = value } }).Select(s => s.Id).ToList();

                // The invalidated sale is left out of this UID filter, and "dni" matches as well
                // as "DNI"; newest first gives second then first.
                Assert.Equal(new[] { second.Id, first.Id }, query("SaleCustomerUid", "dni,51000012", 1, 10));
                // Page 2 with page size 1 holds the older of the two sales.
                Assert.Equal(new[] { first.Id }, query("SaleCustomerUid", "DNI,51000012", 2, 1));
                Assert.Equal(new[] { second.Id, first.Id }, query("SaleByTodaySaleDateCustomerUid", "DNI,51000012", 1, 10));
                // The window is two DateTime tick counts, one day before and one day after now,
                // joined by a comma.
                var window = DateTime.Now.AddDays(-1).Ticks + "," + DateTime.Now.AddDays(1).Ticks;
                // Filtering by UID, promotion id and window finds only the sale that carried the
                // expired promotion.
                Assert.Equal(new[] { second.Id }, query("SaleCustomerUidPromoId", "DNI,51000012," + expired.Id + "," + window, 1, 10));
                // Two filters combine: the date of the second sale formatted yyyy-MM-dd and the
                // customer's UID, both of which the first and second sales match.
                Assert.Equal(new[] { second.Id, first.Id }, service.QuerySale(1, 10, byDate, new List<FilterInfo>
                {
                    new FilterInfo { Spec = "SaleDate", Value = second.SaleDate.ToString("yyyy-MM-dd") }, new FilterInfo { Spec = "SaleCustomerUid", Value = "DNI,51000012" }
                }).Select(s => s.Id));
                // Without filters the invalidated sale is listed too; page size 1000 keeps it
                // within the first page of a shared database.
                Assert.Contains(invalidated.Id, service.QuerySale(1, 1000, byDate, null).Select(s => s.Id));

                // All three sales with the current promotion are counted, the invalidated one
                // included.
                Assert.Equal(3, service.GetCountSalePromotion(current.Id));
                // The expired promotion is on the second sale, but that sale falls outside the
                // promotion's validity, so none are counted.
                Assert.Equal(0, service.GetCountSalePromotion(expired.Id));
            }
        }

        [Fact]
        public void OrphanPointOfSaleArticlesAreListedPatchedLookedUpAndUpdated()
        {
            using (var context = database.NewContext())
            {
                var office = NewOffice(context, "BO-V8", out var enrolledBy);
                var customer = NewCustomer(context, "BO-V8", enrolledBy, "51000013");
                var coffee = ProductTests.NewProduct(context, "Café V8", 10);
                var service = new SaleService(context);
                // The lines give point-of-sale article references instead of product ids, so they
                // earn no points.
                var sale = service.AddSale(new SaleAddDto
                {
                    BranchOfficeId = office.Id, CustomerId = customer.Id, CustomerCardId = customer.ActiveCard.Id, SalePromotions = new List<SalePromotionDto>(),
                    Detail = new List<SaleDetailDto> { new SaleDetailDto { PosArticleRef = "8801", Amount = 2 }, new SaleDetailDto { PosArticleRef = "8802", Amount = 1 } }
                });
                Assert.Equal(0, sale.PointsLog.Points);
                var groupId = office.FranchiseGroupId;

                // Orphans of other tests' groups are filtered out by FranchiseGroupId; the
                // references come back as numbers with the quantities sold.
                var orphans = service.QueryOrphan().Where(o => o.FranchiseGroupId == groupId).ToList();
                Assert.Equal(new[] { 8801, 8802 }, orphans.Select(o => o.FranchiseArticleId));
                Assert.Equal(new[] { 2, 1 }, orphans.Select(o => o.ArticlesQuantity));
                // No patch is stored for a reference until AddOrphanPatched is called.
                Assert.Null(service.GetOrphan(groupId, 8801));

                // A patch maps a reference to a product; one without SmartLoyaltyArticleId is
                // still stored, with no product.
                Assert.Equal(coffee.Id, service.AddOrphanPatched(new OrphanPatchedDto { FranchiseGroupId = groupId, FranchiseArticleId = 8801, SmartLoyaltyArticleId = coffee.Id }).SmartLoyaltyArticleId);
                Assert.Equal(8802, service.AddOrphanPatched(new OrphanPatchedDto { FranchiseGroupId = groupId, FranchiseArticleId = 8802 }).FranchiseArticleId);
                Assert.Equal(coffee.Id, service.GetOrphan(groupId, 8801).SmartLoyaltyArticleId);
                Assert.Null(service.GetOrphan(groupId, 8802).SmartLoyaltyArticleId);
                // A patch naming product -1 is refused with null and leaves the earlier mapping of
                // 8801 in place.
                Assert.Null(service.AddOrphanPatched(new OrphanPatchedDto { FranchiseGroupId = groupId, FranchiseArticleId = 8801, SmartLoyaltyArticleId = -1 }));
                Assert.Equal(coffee.Id, service.GetOrphan(groupId, 8801).SmartLoyaltyArticleId);
                // Once both references are patched, the group has no orphans left.
                Assert.DoesNotContain(service.QueryOrphan(), o => o.FranchiseGroupId == groupId);

                // OrphanArticleUpdate writes patched products onto sale details: the 8801 line
                // gets the coffee, the 8802 line, patched with no product, keeps a null ArticleId.
                Assert.True(service.OrphanArticleUpdate());
                var details = context.GetView<SaleDetail, int>().Query(d => d.SaleId == sale.Id).OrderBy(d => d.PosArticleRef).Select(d => d.ArticleId).ToList();
                Assert.Equal(new int?[] { coffee.Id, null }, details);
            }
        }
    }
}
