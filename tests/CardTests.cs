/*
 * Tests the card service against a shared database. It covers physical cards, cards handed to
 * holders who are not yet customers and are known only by a uid code and serie, the points held
 * for those holders, and turning on exchanges for a registered customer's card. Each test creates
 * its own franchise group and branch office with their own codes, and uses its own uid series and
 * fresh card numbers, so tests sharing the database do not collide. Work saved in one context is
 * read back through a new one, so the assertions check stored rows rather than objects still held
 * in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CardContext;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
using VallaLio.Solution.SmartLoyalty.Service.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Service.SaleContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    /// <summary>
    /// xUnit never runs classes of the "Database" collection in parallel. The Database passed to
    /// the constructor comes from that collection's fixture, so every test here works on the same
    /// store.
    /// </summary>
    [Collection("Database")]
    public class CardTests
    {
        private readonly Database database;
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test starts with an empty
        /// in-memory user store. Groups, staff and customer logins are registered in it.
        /// </summary>
        private readonly InMemoryUserManagementService users = new InMemoryUserManagementService();

        public CardTests(Database database)
        {
            this.database = database;
        }

        /// <summary>
        /// Builds a points entry for a pending holder with UidCode "DNI". A null concept falls back
        /// to the GiftToCustomer code, but any other value, even " ", is passed through unchanged,
        /// which is how the blank-concept rule is reached. CardPendingAffiliateId is left unset, so
        /// callers either fill it in or let the service find the holder by uid.
        /// </summary>
        private static CardPendingAffiliatePointsDto PendingPoints(string uidSerie, int points, string concept = null)
        {
            return new CardPendingAffiliatePointsDto { UidCode = "DNI", UidSerie = uidSerie, Concept = concept ?? CodeConst.EventType.GiftToCustomer.Code, Points = points };
        }

        [Fact]
        public void PhysicalCardIsIssuedFoundAndUpdated()
        {
            var number = Cards.NewNumber();
            int id;
            using (var context = database.NewContext())
            {
                // The group and office codes are unique to this test, so the codes read back
                // through the card can be compared exactly.
                var office = FranchiseTests.NewOffice(context, FranchiseTests.NewGroup(context, users, "FG-CD1").Id, "BO-CD1");
                var service = new CardService(context);
                // Only the Id is kept, because the second context looks the card up again by Id
                // and by number.
                id = service.AddCard(new CardDto { Number = number, Holder = "TITULAR", ValidSince = DateTime.Today, BranchOfficeId = office.Id }).Id;

                // The card's branch office is expected to carry its own code and its franchise
                // group's code into the adapted DTO.
                var info = service.GetCard(number).AdaptToCardDto();
                Assert.Equal(("BO-CD1", "FG-CD1"), (info.BranchOfficeCode, info.FranchiseGroupCode));
                info.Holder = "OTRO TITULAR";
                info.ValidTo = DateTime.Today.AddYears(2);
                service.UpdateCard(info);
                context.ApplyChanges(); // UpdateCard leaves the saving to the caller
            }
            // A fresh context makes the assertions read the saved update rather than the tracked
            // entity from the first block.
            using (var context = database.NewContext())
            {
                var service = new CardService(context);
                var card = service.GetCard(id);
                Assert.Equal(("OTRO TITULAR", (DateTime?)DateTime.Today.AddYears(2)), (card.Holder, card.ValidTo));
                Assert.Equal(id, service.GetCard(number).Id);
                Assert.Equal(id, service.GetCard(number, true).Id); // active from the day it is issued
                Assert.Null(service.GetCard(number).AdaptToCardInfoDto().UidSerie); // no holder yet

                // A second AddCard with the same number is refused before the card's other fields
                // are checked, since the DTO carries only the number.
                Assert.Equal(BusinessRulesCode.CardExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCard(new CardDto { Number = number })).Code);
                // Unlike the output of Cards.NewNumber, this number fails the Luhn check.
                Assert.Equal(BusinessRulesCode.InvalidCardNumber.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCard(new CardDto { Number = "6042000000000001" })).Code);
                // No stored card has a negative Id, so the update cannot find its target.
                Assert.Equal(BusinessRulesCode.CardNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.UpdateCard(new CardDto { Id = -1 })).Code);
            }
        }

        [Fact]
        public void PendingHolderIsPreRegisteredWithCardAndCodesFixedLookedUpAndDeactivated()
        {
            // first and second go to the same pending holder one after the other. web is
            // registered through the web form with the holder's personal data.
            string first = Cards.NewNumber(), second = Cards.NewNumber(), web = Cards.NewNumber();
            Guid officeId, groupId;
            using (var context = database.NewContext())
            {
                var group = FranchiseTests.NewGroup(context, users, "FG-CD2");
                var office = FranchiseTests.NewOffice(context, group.Id, "BO-CD2");
                var service = new CardService(context);

                // Registers card first for a holder known only as DNI 42000001 at the office,
                // before that person is a customer.
                var pending = service.AddCardPendingAffiliate(first, "DNI", "42000001", office.Id);
                var security = pending.Card.AdaptToCardDto().SecurityCode;
                // The generated security code is expected to be nine characters: three decimal
                // digits, three hexadecimal digits, then three decimal digits.
                Assert.Matches("^[0-9]{3}[0-9A-F]{3}[0-9]{3}$", security);
                // The lower-case "dni" still finds the holder. The call issues a new web code that
                // must differ from the security code created at registration.
                var renewed = service.NewTokenIdentity(first, "dni", "42000001", office.Id);
                Assert.NotEqual(security, renewed.AdaptToCustomerCardPendingDto().WebCode);

                var holder = service.AddCustomerCardPending(new CustomerCardPendingDto
                {
                    CardNumber = web, BranchOfficeId = office.Id, UidCode = "DNI", UidSerie = "42000002", Email = "web@correo.com", FirstName = "Ana", LastName = "Paz"
                }).AdaptToCustomerCardPendingDto();
                Assert.Equal(("Paz", web), (holder.LastName, holder.CardNumber));
                Assert.NotNull(service.GetCard(web).ExchangeActivated);

                service.AddCardPendingAffiliate(second, "DNI", "42000001", office.Id); // the older card is deactivated
                officeId = office.Id;
                groupId = group.Id;
            }
            using (var context = database.NewContext())
            {
                var service = new CardService(context);
                // Changes the holder's serie from 42000001 to 42000011. Every lookup in the third
                // block uses the new serie for both first and second, so the change reaches the
                // holder rather than a single card.
                var fixedUid = service.ModifyUidInCardPending(new FixPendingCardDto { OldUidCode = "DNI", OldUidSerie = "42000001", UidCode = "DNI", UidSerie = "42000011", BranchOfficeId = officeId });
                Assert.Equal("42000011", fixedUid.AdaptToFixPendingCardDto().UidSerie);

                Assert.True(service.DeactivateCustomerPendingCard(new CardDto { Number = web, FranchiseGroupId = groupId, UidCode = "dni", UidSerie = "42000002", DeactivateNote = "extraviada" }));
            }
            using (var context = database.NewContext())
            {
                var service = new CardService(context);
                // By uid, only the active card (second) comes back. first was deactivated when
                // second was assigned.
                Assert.Equal(second, service.GetCardPendingAffiliate("DNI", "42000011").Card.Number);
                // The holder text of a pending card is built from the uid, and it shows the fixed
                // serie, not the one used at registration.
                Assert.Equal("Pending - DNI : 42000011", service.GetCardPendingAffiliate(second).Card.Holder);
                Assert.Equal(second, service.GetCardPendingAffiliate(service.GetCard(second).Id).Card.Number);
                // Looked up by number, a deactivated pending card yields null. The ActivatedOrNot
                // variant on the next line still finds it, with the note set when a newer card
                // replaced it.
                Assert.Null(service.GetCardPendingAffiliate(first));
                Assert.Equal("Nueva tarjeta asignada", service.GetCardPendingAffiliateActivatedOrNot(first).Card.DeactivateNote);
                // The "First" lookups return the earliest card the holder got, first, even though
                // it is deactivated. The newest-security-code lookup returns second.
                Assert.Equal(first, service.GetFirstCardPendingAffiliate("DNI", "42000011").Card.Number);
                Assert.Equal(first, service.GetFirstCard("DNI", "42000011").Card.Number);
                Assert.Equal(first, service.GetFirstActivatedCard("DNI", "42000011").Number);
                Assert.Equal(service.GetCard(first).ActivatedDate, service.GetActivatedDateCard("DNI", "42000011"));
                Assert.Equal(second, service.GetPendingCardByNewestSecurityCode("DNI", "42000011").Card.Number);
                Assert.Equal("extraviada", service.GetCard(web).DeactivateNote);
                // Once the web holder's only card is deactivated, looking up that holder by uid
                // finds nothing.
                Assert.Null(service.GetCardPendingAffiliate("DNI", "42000002"));
            }
        }

        [Fact]
        public void PendingCardRulesAnswerWithTheirErrors()
        {
            using (var context = database.NewContext())
            {
                var group = FranchiseTests.NewGroup(context, users, "FG-CD3");
                var office = FranchiseTests.NewOffice(context, group.Id, "BO-CD3");
                var other = FranchiseTests.NewOffice(context, FranchiseTests.NewGroup(context, users, "FG-CD3B").Id, "BO-CD3B");
                var service = new CardService(context);
                // old is assigned before card to the same holder, so by the checks below old is
                // deactivated and card is the active one.
                string card = Cards.NewNumber(), old = Cards.NewNumber();
                service.AddCardPendingAffiliate(old, "DNI", "43000001", office.Id);
                service.AddCardPendingAffiliate(card, "DNI", "43000001", office.Id);
                // A card already held by a registered customer, used to reach the UsedCard rule.
                var customerCard = CustomerTests.NewCustomer(context, users, "CD3C", "43000002").ActiveCard.Card.Number;

                // card already belongs to holder 43000001, so giving it to holder 43000003 is
                // refused.
                Assert.Equal(BusinessRulesCode.CardAlreadyAssigned.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCardPendingAffiliate(card, "DNI", "43000003", office.Id)).Code);
                // A random Guid matches no office, and the office is checked before anything else
                // in the DTO.
                Assert.Equal(BusinessRulesCode.SpecialBranchOfficeNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCustomerCardPending(new CustomerCardPendingDto { CardNumber = Cards.NewNumber(), BranchOfficeId = Guid.NewGuid() })).Code);
                Assert.Equal(BusinessRulesCode.CardAlreadyAssigned.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCustomerCardPending(new CustomerCardPendingDto { CardNumber = card, BranchOfficeId = office.Id })).Code);

                // Each tuple pairs a card and a serie with the rule it should hit: an unknown
                // number, the deactivated old card, a registered customer's card, and the active
                // card under a serie that does not own it.
                foreach (var (number, uidSerie, code) in new[] { (Cards.NewNumber(), "43000001", BusinessRulesCode.CardNotExists), (old, "43000001", BusinessRulesCode.DeactivatedCard),
                                                                 (customerCard, "43000002", BusinessRulesCode.UsedCard), (card, "43000009", BusinessRulesCode.UidAndCardNumberNotCompatible) })
                    Assert.Equal(code.Code, Assert.Throws<BusinessRulesException>(() => service.NewTokenIdentity(number, "DNI", uidSerie, office.Id)).Code);

                // other belongs to a different franchise group, so it may not edit a holder
                // registered at office.
                Assert.Equal(BusinessRulesCode.EditPendingCardNotBelongToBranchOffice.Code, Assert.Throws<BusinessRulesException>(() =>
                    service.ModifyUidInCardPending(new FixPendingCardDto { OldUidCode = "DNI", OldUidSerie = "43000001", UidCode = "DNI", UidSerie = "1", BranchOfficeId = other.Id })).Code);

                // old is already deactivated, so deactivating it again reports it as not found.
                Assert.Equal(BusinessRulesCode.DeactivateCardNotExists.Code, Assert.Throws<BusinessRulesException>(() =>
                    service.DeactivateCustomerPendingCard(new CardDto { Number = old, FranchiseGroupId = group.Id, UidCode = "DNI", UidSerie = "43000001" })).Code);
                // The active card is given with the other group's id, so it does not belong there.
                Assert.Equal(BusinessRulesCode.DeactivateCardNotBelongToBranchOffice.Code, Assert.Throws<BusinessRulesException>(() =>
                    service.DeactivateCustomerPendingCard(new CardDto { Number = card, FranchiseGroupId = other.FranchiseGroupId, UidCode = "DNI", UidSerie = "43000001" })).Code);
                // The right card and group, but a serie that is not the card's holder.
                Assert.Equal(BusinessRulesCode.CustomerIdAndCardNumberNotCompatible.Code, Assert.Throws<BusinessRulesException>(() =>
                    service.DeactivateCustomerPendingCard(new CardDto { Number = card, FranchiseGroupId = group.Id, UidCode = "DNI", UidSerie = "43000009" })).Code);
            }
        }

        [Fact]
        public void PendingHolderPointsAreAddedInvalidatedQueriedAndPassToTheCustomerOnRegistration()
        {
            var card = Cards.NewNumber();
            Guid customerId;
            string enrolledBy;
            using (var context = database.NewContext())
            {
                var group = FranchiseTests.NewGroup(context, users, "FG-CD4");
                var office = FranchiseTests.NewOffice(context, group.Id, "BO-CD4");
                var staff = StaffTests.NewFranchiseStaff(context, users, group.Id, "23000444");
                var service = new CardService(context);
                var pending = service.AddCardPendingAffiliate(card, "DNI", "44000001", office.Id);

                // Two entries go to the same holder by its id: 40 points that are kept and 15 that
                // are invalidated.
                var kept = PendingPoints("44000001", 40);
                kept.CardPendingAffiliateId = pending.Id;
                service.AddCardPendingAffiliatePoints(kept);
                var dropped = PendingPoints("44000001", 15);
                dropped.CardPendingAffiliateId = pending.Id;
                // The stored Id is copied back because the invalidation looks the entry up by Id.
                // Without it the call would hit the PendingPointsNotExists rule.
                dropped.Id = service.AddCardPendingAffiliatePoints(dropped).Id;
                Assert.NotNull(service.InvalidateCardPendingAffiliatePoints(dropped).InvalidateDate);

                // The "Uid" filter takes the code and the serie joined by a comma. Sorted by
                // InvalidateDate, then ProcessedDate, then Concept, the test expects the kept 40
                // before the invalidated 15.
                var points = service.QueryCardPendingAffiliatePoints(1, 10, new List<SortInfo> { new SortInfo { Field = "InvalidateDate" }, new SortInfo { Field = "ProcessedDate" }, new SortInfo { Field = "Concept" } },
                                                                     new FilterInfo { Spec = "Uid", Value = "DNI,44000001" })
                    .ToList().Select(p => p.AdaptToCardPendingAffiliatePointsDto()).ToList();
                Assert.Equal(new[] { 40, 15 }, points.Select(p => p.Points));
                // The card-number filter counts both entries, so invalidated points are still
                // listed.
                Assert.Equal(2, service.QueryCardPendingAffiliatePoints(1, 10, new List<SortInfo>(), new FilterInfo { Spec = "CardNumber", Value = card }).Count());

                // A product worth 3 points per unit, stored first so the sale can refer to its
                // generated Id.
                var product = new Product { Name = "Agua", Points = 3, ForSale = true, ProductGroup = new ProductGroup { Name = "Aguas", Description = "Aguas" } };
                context.GetView<Product, int>().Add(product);
                context.ApplyChanges();
                // The holder buys one unit by card number and uid before being a customer, so the
                // 3 points wait for the registration.
                new SaleService(context).AddSale(new SaleAddDto
                {
                    BranchOfficeId = office.Id, CardNumber = card, CustomerUidCode = "DNI", CustomerUidSerie = "44000001",
                    Detail = new List<SaleDetailDto> { new SaleDetailDto { ArticleId = product.Id, Amount = 1 } }, SalePromotions = new List<SalePromotionDto>()
                });
                // Registration needs an enrolling staff member's user name. It is taken here while
                // the user store still knows the staff login created in this context.
                enrolledBy = users.GetUser(staff.UserId.Value).UserName;
            }
            using (var context = database.NewContext())
            {
                // Registers the holder with the same serie and card, which is what links the
                // pending points and the pending sale to the new customer.
                var customer = new CustomerService(context).AddCustomer(CustomerRegistrationTests.NewCustomerDto("44000001", card, "BO-CD4", enrolledBy), users);
                context.ApplyChanges(); // the caller's unit of work stores what registration linked
                customerId = customer.Id;
            }
            using (var context = database.NewContext())
            {
                var customer = new CustomerService(context).GetCustomer(customerId);
                // Only the kept 40 becomes a gift entry. The invalidated 15 is not carried over.
                Assert.Equal(40, customer.PointsLog.Single(p => p.EventTypeCode == CodeConst.EventType.GiftToCustomer.Code).Points);
                Assert.Equal(3, customer.PointsLog.Single(p => p.EventTypeCode == CodeConst.EventType.EarnPointsByBuying.Code).Points);
                // Traced: 20 from the extra-data bonus of the registration form, plus the kept
                // gift of 40, plus 3 from one unit of the product, gives 63.
                Assert.Equal(20 + 40 + 3, customer.Points);
                Assert.Equal(3, customer.Sales.Single().PointsLog.Points);
                // After registration, each of this card's entries has a customer points log
                // exactly when it was not invalidated.
                Assert.All(new CardService(context).QueryCardPendingAffiliatePoints(1, 10, new List<SortInfo>(), new FilterInfo { Spec = "Concept", Value = "gifttocustomer" })
                                                   .ToList().Where(p => p.CardPendingAffiliate.Card.Number == card).ToList(),
                           p => Assert.Equal(p.InvalidateDate == null, p.CustomerPointsLogId != null));
            }
        }

        [Fact]
        public void PendingPointsRulesAnswerWithTheirErrors()
        {
            using (var context = database.NewContext())
            {
                // Pending points are checked against holder 45000001 of this office.
                var office = FranchiseTests.NewOffice(context, FranchiseTests.NewGroup(context, users, "FG-CD5").Id, "BO-CD5");
                var service = new CardService(context);
                var pending = service.AddCardPendingAffiliate(Cards.NewNumber(), "DNI", "45000001", office.Id);
                var points = PendingPoints("45000001", 10); // the holder is found by the uid
                points.Id = service.AddCardPendingAffiliatePoints(points).Id;
                service.InvalidateCardPendingAffiliatePoints(points);

                // No pending holder has serie 45000009, so the points cannot be attached to
                // anyone.
                Assert.Equal(BusinessRulesCode.PendingCustomerNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCardPendingAffiliatePoints(PendingPoints("45000009", 10))).Code);
                // A blank concept passes through PendingPoints unchanged and matches no event
                // code.
                Assert.Equal(BusinessRulesCode.CodePointsNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCardPendingAffiliatePoints(PendingPoints("45000001", 10, " "))).Code);
                // Zero points is refused as no points assigned.
                Assert.Equal(BusinessRulesCode.NoPointsAsgned.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCardPendingAffiliatePoints(PendingPoints("45000001", 0))).Code);
                Assert.Equal(BusinessRulesCode.PendingPointsNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.InvalidateCardPendingAffiliatePoints(new CardPendingAffiliatePointsDto { Id = -1 })).Code);
                Assert.Equal(BusinessRulesCode.InvalidatedPendingPointsAllReady.Code,
                    Assert.Throws<BusinessRulesException>(() => service.InvalidateCardPendingAffiliatePoints(points)).Code);
                // Editing gift points also looks the holder up by uid first, and this serie has no
                // holder.
                Assert.Equal(BusinessRulesCode.PendingCustomerNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ModifyGiftPointsInCardPending(new CardDto { UidCode = "DNI", UidSerie = "45000009" })).Code);
            }
        }

        [Fact]
        public void CustomersCardIsActivatedForExchanges()
        {
            using (var context = database.NewContext())
            {
                var service = new CardService(context);
                // A full customer from CustomerTests.NewCustomer, with group FG-CD6, office BO-CD6
                // and last name "Sosa".
                var customer = CustomerTests.NewCustomer(context, users, "CD6", "46000001");
                var card = customer.ActiveCard.Card.Number;
                // A registered customer's card starts with exchanges not enabled, unlike a
                // web-registered pending card.
                Assert.Null(customer.ActiveCard.Card.ExchangeActivated);

                // The lower-case uid code is accepted. The adapted info then carries the
                // customer's serie, last name and the code of the office where the customer
                // registered.
                Assert.True(service.ActivateCardForExchange(card, "dni", "46000001"));
                var info = service.GetCard(card).AdaptToCardInfoDto();
                Assert.Equal((true, "46000001", "Sosa", "BO-CD6"), (info.ExchangeActivated, info.UidSerie, info.CustomerLastName, info.BranchOfficeCode));

                // The card is right but the serie has no customer.
                Assert.Equal(BusinessRulesCode.CustomerNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ActivateCardForExchange(card, "DNI", "46000009")).Code);
                // A fresh number is not the customer's first active card, so it is refused even
                // though the uid is right.
                Assert.Equal(BusinessRulesCode.CustomerCardNumberDiffersFirstActivatedCard.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ActivateCardForExchange(Cards.NewNumber(), "DNI", "46000001")).Code);
                // With no card number, the lookup fails before any uid is needed.
                Assert.Equal(BusinessRulesCode.CardNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ActivateCardForExchange(null)).Code);
            }
        }
    }
}
