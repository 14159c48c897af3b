/*
 * Tests customer registration and its refusals. It also provides the registration DTO that the
 * other test classes reuse. A registration ties together the person, the card, a login in the user
 * store, the enrolling staff member and bonus points. It also takes over a sale made earlier under
 * the same card and uid, once the caller's context saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CardContext;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Service.SaleContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class CustomerRegistrationTests
    {
        private readonly Database database;
        private readonly InMemoryUserManagementService users = new InMemoryUserManagementService();

        public CustomerRegistrationTests(Database database)
        {
            this.database = database;
        }

        internal static CustomerAddDto NewCustomerDto(string uidSerie, string cardNumber, string officeCode, string enrolledBy)
        {
            return new CustomerAddDto
            {
                Person = new PersonDto { UidCode = "DNI", UidSerie = uidSerie, FirstName = "Lucía", LastName = "Sosa", Email = uidSerie + "@correo.com", BirthDate = new DateTime(1985, 3, 14), GenderCode = "F" },
                BranchOfficeCode = officeCode, CardNumber = cardNumber, FormDate = DateTime.Today, NonMandatoryData = true, UserNameEnrolled = enrolledBy
            };
        }

        [Fact]
        public void CustomerIsRegisteredWithPersonCardLoginEnrolmentBonusAndPendingSale()
        {
            var card = Cards.NewNumber();
            Guid customerId, staffId;
            using (var context = database.NewContext())
            {
                var group = FranchiseTests.NewGroup(context, users, "FG-R1");
                var office = FranchiseTests.NewOffice(context, group.Id, "BO-R1");
                var staff = StaffTests.NewFranchiseStaff(context, users, group.Id, "23000111");
                staffId = staff.StaffId;
                // 15 points per unit, so the pending sale of 2 units is worth 30.
                var product = new Product { Name = "Café", Points = 15, ForSale = true, ProductGroup = new ProductGroup { Name = "Bebidas", Description = "Bebidas calientes" } };
                context.GetView<Product, int>().Add(product);
                context.ApplyChanges();

                // The card is handed to the not-yet-customer holder first, so the sale below can
                // be made by card and uid.
                new CardService(context).AddCardPendingAffiliate(card, "DNI", "31222333", office.Id);
                var pendingSale = new SaleService(context).AddSale(new SaleAddDto
                {
                    BranchOfficeId = office.Id, CardNumber = card, CustomerUidCode = "DNI", CustomerUidSerie = "31222333",
                    Detail = new List<SaleDetailDto> { new SaleDetailDto { ArticleId = product.Id, Amount = 2 } }, SalePromotions = new List<SalePromotionDto>()
                });
                // No customer exists yet for this sale, so it is stored with no customer.
                Assert.Null(pendingSale.CustomerId);

                var customerInfo = NewCustomerDto("31222333", card, "BO-R1", users.GetUser(staff.UserId.Value).UserName);
                // Giving an address gives the complementary-data bonus as well. NewCustomer in
                // CustomerTests registers without one and gets only 20.
                customerInfo.Person.Address = new AddressDto { Street = "mitre", StreetNumber = "10", LocationId = FranchiseTests.NewLocation(context, "L-R1") };
                var customer = new CustomerService(context).AddCustomer(customerInfo, users);
                context.ApplyChanges(); // the caller's unit of work stores the pending sales linked to the customer
                customerId = customer.Id;
                // The customer shares its Id with its person.
                Assert.Equal(customer.Id, customer.Person.Id);
            }
            using (var context = database.NewContext())
            {
                var customer = new CustomerService(context).GetCustomer(customerId);
                Assert.Equal("Sosa", customer.Person.LastName);
                Assert.Equal(card, customer.ActiveCard.Card.Number);
                Assert.Equal(staffId, customer.EnrolledId);
                Assert.Equal("BO-R1", customer.RegisterBy.Code);
                var login = users.GetUser(customer.UserId);
                // The login is named after the uid serie and holds the customer's Id as a
                // CustomerId attribute.
                Assert.Equal("31222333", login.UserName);
                Assert.Equal(customerId.ToString(), login.Attributes.Single(a => a.AttributeCode == CodeConst.Attribute.CustomerId.Code).Value);

                // Sorted codes are compared, so the order in which registration logs the events
                // does not matter.
                Assert.Equal(new[] { CodeConst.EventType.BonusByComplementaryDataForm.Code, CodeConst.EventType.BonusByExtraDataForm.Code, CodeConst.EventType.EarnPointsByBuying.Code, CodeConst.EventType.NewCustomer.Code },
                             customer.PointsLog.Select(p => p.EventTypeCode).OrderBy(c => c));
                // Traced: 10 for complementary data, 20 for extra data, and 30 from the two
                // 15-point products of the pending sale.
                Assert.Equal(10 + 20 + 30, customer.Points);
                var sale = context.GetView<Sale, int>().Query(s => s.CustomerId == customerId).Single();
                Assert.Equal(30, sale.PointsLog.Points);
            }
        }

        [Fact]
        public void RegisteringTheSamePersonTwiceOrAHeldCardIsRefused()
        {
            using (var context = database.NewContext())
            {
                var group = FranchiseTests.NewGroup(context, users, "FG-R2");
                FranchiseTests.NewOffice(context, group.Id, "BO-R2");
                var staff = StaffTests.NewFranchiseStaff(context, users, group.Id, "23000222");
                var enrolledBy = users.GetUser(staff.UserId.Value).UserName;
                var service = new CustomerService(context);
                var card = Cards.NewNumber();
                // The first registration of 32000001 with card succeeds, and every refusal below
                // is measured against it.
                service.AddCustomer(NewCustomerDto("32000001", card, "BO-R2", enrolledBy), users);

                // Same serie with a new card: the person is already a customer.
                Assert.Equal(BusinessRulesCode.CustomerExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCustomer(NewCustomerDto("32000001", Cards.NewNumber(), "BO-R2", enrolledBy), users)).Code);
                // New person, but the card is already held by 32000001.
                Assert.Equal(BusinessRulesCode.CustomerCardPrevious.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCustomer(NewCustomerDto("32000002", card, "BO-R2", enrolledBy), users)).Code);
                // "NONE" is not a branch office code.
                Assert.Equal(BusinessRulesCode.CustomerBranchOfficeCodeInvalidOrMissing.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCustomer(NewCustomerDto("32000003", Cards.NewNumber(), "NONE", enrolledBy), users)).Code);
                // "nobody" is not a user name in this store, so no enrolling staff member can be
                // found.
                Assert.Equal(BusinessRulesCode.CustomerEnrolledNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCustomer(NewCustomerDto("32000004", Cards.NewNumber(), "BO-R2", "nobody"), users)).Code);
            }
        }
    }
}
