/*
 * Tests the customer service after registration: editing, new cards, adding points, movement
 * reports, lookups, queries and counts, and bulk gift points given to group employees. NewCustomer
 * builds a registered customer for these tests and for CardTests. It creates a group, an office at
 * "Corrientes 1234" and an enrolling staff member, then saves. The private
 * CustomerApplicationService passes the group service's point grants on to
 * CustomerService.NewCustomerPoints.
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
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.GroupContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Service.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Service.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Service.GroupContext;
using VallaLio.Solution.SmartLoyalty.Service.SaleContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class CustomerTests
    {
        private readonly Database database;
        private readonly InMemoryUserManagementService users = new InMemoryUserManagementService();

        public CustomerTests(Database database)
        {
            this.database = database;
        }

        /// <summary>A customer registered at a new branch office "BO-{code}" (at Corrientes 1234) of a new group "FG-{code}".</summary>
        internal static Customer NewCustomer(DataContext context, IUserManagementApplicationService users, string code, string uidSerie, string card = null)
        {
            // The group, office and location codes are all derived from code, so each caller must
            // pass a code no other test uses.
            var group = FranchiseTests.NewGroup(context, users, "FG-" + code);
            var office = new FranchiseService(context).AddBranchOffice(new BranchOfficeDto
            {
                Code = "BO-" + code, Name = "sucursal " + code, FranchiseGroupId = group.Id, Phones = new List<PhoneDto>(),
                Address = new AddressDto { Street = "Corrientes", StreetNumber = "1234", LocationId = FranchiseTests.NewLocation(context, "L-" + code) }
            });
            var staff = StaffTests.NewFranchiseStaff(context, users, group.Id, "9" + uidSerie);
            var customer = new CustomerService(context).AddCustomer(
                CustomerRegistrationTests.NewCustomerDto(uidSerie, card ?? Cards.NewNumber(), office.Code, users.GetUser(staff.UserId.Value).UserName), users);
            // Saves before returning, so a caller can read the customer back from a new context.
            context.ApplyChanges();
            return customer;
        }

        /// <summary>The caller's customer application service, through the library's CustomerService.</summary>
        private class CustomerApplicationService : ICustomerApplicationService
        {
            private readonly CustomerService service;

            public CustomerApplicationService(CustomerService service)
            {
                this.service = service;
            }

            /// <summary>
            /// Reorders the arguments into NewCustomerPoints' order (note before points). A grant
            /// counts as done when that call returns an entry rather than null.
            /// </summary>
            public bool AddGiftPointsToCustomer(Guid customerId, string eventTypeCode, int? points, DateTimeOffset logDate, string note)
            {
                return service.NewCustomerPoints(customerId, eventTypeCode, note, points, logDate) != null;
            }
        }

        [Fact]
        public void CustomerIsModifiedAndGetsANewCardThatIsUpdated()
        {
            Guid customerId;
            string oldCard, newCard = Cards.NewNumber();
            using (var context = database.NewContext())
            {
                var customer = NewCustomer(context, users, "CU1", "41000001");
                customerId = customer.Id;
                oldCard = customer.ActiveCard.Card.Number;
            }
            using (var context = database.NewContext())
            {
                var service = new CustomerService(context);
                var customer = service.GetCustomer(customerId);
                // The customer is edited through its DTO, and the changes reach the stored
                // customer only via ModifyCustomer.
                var info = customer.AdaptToCustomerDto();
                info.Person.LastName = "Ríos";
                info.Person.Email = "rios@correo.com";
                info.VisedAndFiled = true;
                info.UserId = Guid.NewGuid(); // a request's user id is not the customer's login
                service.ModifyCustomer(info, users);

                // The new card goes to the registration office. It becomes the active card, and
                // the old one is deactivated with the note "Nueva tarjeta asignada".
                service.AddCustomerCard(customerId, new CardDto { Number = newCard, BranchOfficeId = customer.RegisterById, ValidSince = DateTime.Today });
                var card = service.GetCustomerCard(newCard).Card.AdaptToCardDto();
                card.Holder = "RÍOS, LUCÍA";
                card.VerifyCode = "123";
                // The holder name and verify code edited on the card DTO are stored by the save
                // below.
                service.UpdateCustomerCard(card);
                context.ApplyChanges(); // UpdateCustomerCard leaves the saving to the caller
            }
            using (var context = database.NewContext())
            {
                var customer = new CustomerService(context).GetCustomer(customerId);
                Assert.Equal("Ríos", customer.Person.LastName);
                Assert.NotNull(customer.ArchivedForm);
                var login = users.GetUser(customer.UserId);
                Assert.Equal(("Ríos", "rios@correo.com"), (login.LastName, login.Email));
                Assert.Equal(newCard, customer.ActiveCard.Card.Number);
                Assert.Equal(("RÍOS, LUCÍA", "123"), (customer.ActiveCard.Card.Holder, customer.ActiveCard.Card.VerifyCode));
                var old = customer.Cards.Single(c => c.Card.Number == oldCard).Card;
                Assert.Equal("Nueva tarjeta asignada", old.DeactivateNote);
                Assert.NotNull(old.DeactivatedDate);
            }
        }

        [Fact]
        public void CustomerAndCardRulesAnswerWithTheirErrors()
        {
            using (var context = database.NewContext())
            {
                var service = new CustomerService(context);
                var customer = NewCustomer(context, users, "CU2", "41000002");
                var other = NewCustomer(context, users, "CU2B", "41000003");

                // A random Id matches no customer.
                Assert.Equal(BusinessRulesCode.CustomerNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ModifyCustomer(new CustomerDto { Id = Guid.NewGuid() }, users)).Code);
                Assert.Equal(BusinessRulesCode.CustomerNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCustomerCard(Guid.NewGuid(), new CardDto { Number = Cards.NewNumber() })).Code);
                // other already holds this card, so it cannot be given to customer.
                Assert.Equal(BusinessRulesCode.CustomerCardPrevious.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCustomerCard(customer.Id, new CardDto { Number = other.ActiveCard.Card.Number })).Code);
                Assert.Equal(BusinessRulesCode.CardNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.UpdateCustomerCard(new CardDto { Id = -1 })).Code);
                // Asking for the enroller of an unknown customer fails on the customer, not on the
                // staff member.
                Assert.Equal(BusinessRulesCode.CustomerNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.GetEnrolledStaff(Guid.NewGuid())).Code);
            }
        }

        [Fact]
        public void PointsAreAddedForAnEventTypeAndTheMovementsShown()
        {
            Guid customerId;
            int sale, exchange;
            using (var context = database.NewContext())
            {
                var service = new CustomerService(context);
                var customer = NewCustomer(context, users, "CU3", "41000004");
                var gift = service.AddCustomerPoints(customer.Id, CodeConst.EventType.GiftToCustomer.Code, 100, DateTimeOffset.Now.AddDays(-10), "regalo");
                // With no points given, the bonus uses the event's own 10 points.
                var bonus = service.AddCustomerPoints(customer.Id, CodeConst.EventType.BonusByComplementaryDataForm.Code);
                Assert.Equal((100, 10), (gift.Points, bonus.Points));
                customerId = customer.Id;

                var product = new Product { Name = "Té", Points = 7, ForSale = true, ProductGroup = new ProductGroup { Name = "Infusiones", Description = "Infusiones" } };
                context.GetView<Product, int>().Add(product);
                context.ApplyChanges();
                // A sale made by customer Id and card Id, worth 7 points for one unit of the
                // 7-point product.
                sale = new SaleService(context).AddSale(new SaleAddDto
                {
                    BranchOfficeId = customer.RegisterById, CustomerId = customer.Id, CustomerCardId = customer.ActiveCard.Id,
                    Detail = new List<SaleDetailDto> { new SaleDetailDto { ArticleId = product.Id, Amount = 1 } }, SalePromotions = new List<SalePromotionDto>()
                }).Id;
            }
            using (var context = database.NewContext())
            {
                var customer = new CustomerService(context).GetCustomer(customerId);
                // An exchange with no options and no detail, which still counts as a movement.
                exchange = new ExchangeService(context).AddExchange(new ExchangeDto
                {
                    BranchOfficeId = customer.RegisterById, CustomerId = customer.Id, CustomerCardId = customer.ActiveCard.Id,
                    ExchangeExchangeOptions = new List<ExchangeExchangeOptionDto>(), Detail = new List<ExchangeDetailDto>()
                }).Id;
            }
            using (var context = database.NewContext())
            {
                var service = new CustomerService(context);
                var movements = service.GetCustomerMovements(customerId);
                // Traced: 20 from registration, plus 100 as a gift, plus 10 as a bonus, plus 7
                // from the sale, gives 137.
                Assert.Equal(20 + 100 + 10 + 7, movements.Points);
                Assert.Equal(6, movements.PointsMovements.Count);
                // The running total peaks at the full balance of 137.
                Assert.Equal(137, movements.PointsMovements.Max(m => m.AccumulatedPoints));
                Assert.Equal("41000004", movements.Person.UidSerie);
                Assert.Equal(new[] { "Exchange", "Sale" }, movements.SaleBuyMovements.Select(m => m.MovementTypeCode).OrderBy(c => c));
                Assert.All(movements.SaleBuyMovements, m => Assert.Equal(("Corrientes", "BO-CU3"), (m.Address.Street, m.BranchOfficeCode)));
                Assert.Equal("Té", movements.SaleBuyMovements.Single(m => m.MovementTypeCode == "Sale").Detail.Single().ArticleName);

                // Only the back-dated gift falls in this window. Its running total is 100 because
                // it comes before the registration bonus dated today.
                var lastWeek = service.GetCustomerMovementsByDate(customerId, DateTime.Today.AddDays(-11), DateTime.Today.AddDays(-9));
                Assert.Equal("regalo", lastWeek.PointsMovements.Single().Note);
                Assert.Equal(100, lastWeek.PointsMovements.Single().AccumulatedPoints);
                Assert.Empty(lastWeek.SaleBuyMovements);
                // Both the sale and the exchange were made today.
                Assert.Equal(2, service.GetCustomerMovementsByDate(customerId, DateTime.Today, DateTime.Today.AddDays(1)).SaleBuyMovements.Count);

                // Operation codes are Ids formatted as "000-000-000", so Id 1234 is looked up as
                // "000-001-234".
                var bySale = service.GetCustomerMovementsByCode(customerId, sale.ToString("000-000-000"), "Sale").SaleBuyMovements.Single();
                Assert.Equal((7, "Corrientes"), (bySale.Points, bySale.Address.Street));
                var byExchange = service.GetCustomerMovementsByCode(customerId, exchange.ToString("000-000-000"), "Exchange").SaleBuyMovements.Single();
                Assert.Equal((exchange.ToString("000-000-000"), "Corrientes"), (byExchange.ExchangeOperationCode, byExchange.Address.Street));
            }
        }

        [Fact]
        public void PointsRulesAnswerWithTheirErrors()
        {
            using (var context = database.NewContext())
            {
                var service = new CustomerService(context);
                var customer = NewCustomer(context, users, "CU4", "41000005");

                // "Nothing" is not an event type code.
                Assert.Equal(BusinessRulesCode.CodePointsNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCustomerPoints(customer.Id, "Nothing", 5)).Code);
                // A gift has no fixed points, so the amount must be given.
                Assert.Equal(BusinessRulesCode.PointsNotSet.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCustomerPoints(customer.Id, CodeConst.EventType.GiftToCustomer.Code)).Code);
                // This bonus has fixed points, so an amount given as well is refused.
                Assert.Equal(BusinessRulesCode.PointsInformedAndSet.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddCustomerPoints(customer.Id, CodeConst.EventType.BonusByExtraDataForm.Code, 5)).Code);
                // Every movement report checks the customer first, whatever its date range or
                // code.
                foreach (Action movements in new Action[] { () => service.GetCustomerMovements(Guid.NewGuid()),
                                                            () => service.GetCustomerMovementsByDate(Guid.NewGuid(), DateTime.Today, DateTime.Today),
                                                            () => service.GetCustomerMovementsByCode(Guid.NewGuid(), "000-000-001", "Sale") })
                    Assert.Equal(BusinessRulesCode.CustomerNotExists.Code, Assert.Throws<BusinessRulesException>(movements).Code);
            }
        }

        [Fact]
        public void CustomersAreFoundListedCountedAndAdapted()
        {
            var card = Cards.NewNumber();
            using (var context = database.NewContext())
            {
                // The card number is passed in so it can be looked up and filtered on below.
                NewCustomer(context, users, "CU5", "41000006", card);
            }
            using (var context = database.NewContext())
            {
                var service = new CustomerService(context);
                // The uid code is matched without regard to case.
                var customer = service.GetCustomer("dni", "41000006");
                Assert.Equal(customer.Id, service.GetCustomer(customer.Id).Id);
                Assert.Equal(customer.Id, service.GetCustomerCard(card).CustomerId);
                Assert.Equal(card, service.GetCustomerCard(customer.ActiveCard.Id).Card.Number);

                var dto = customer.AdaptToCustomerDto();
                // With no address in the registration, the balance is just the 20-point extra-data
                // bonus.
                Assert.Equal((card, "Sosa", 20, true), (dto.Card.Number, dto.Person.LastName, dto.Points, dto.NonMandatoryData));
                Assert.Equal(20, customer.AdaptToCustomerPointsBalanceDto().Points);
                Assert.Equal(20, customer.PointsLog.Select(p => p.AdaptToPointLogDto()).Single(p => p.EventTypeCode == CodeConst.EventType.BonusByExtraDataForm.Code).Points);
                Assert.Equal("Sosa", customer.AdaptToCustomerMovementsDto().Person.LastName);
                Assert.Equal("941000006", service.GetEnrolledStaff(customer.Id).Person.UidSerie);

                // Filter values are strings, so Guid filters take the Id's text form.
                var byOffice = new List<FilterInfo> { new FilterInfo { Spec = "BranchOffice", Value = customer.RegisterById.ToString() } };
                var sort = new List<SortInfo> { new SortInfo { Field = "LastName" }, new SortInfo { Field = "CardNumber" }, new SortInfo { Field = "FormDate" } };
                Assert.Equal(customer.Id, service.QueryCustomer(1, 10, sort, byOffice).Single().Id);
                Assert.Equal(1, service.CountCustomer(byOffice));
                Assert.Equal(1, service.CountCustomer(new List<FilterInfo> { new FilterInfo { Spec = "FullSearch", Value = card } }));
                Assert.Equal(1, service.CountCustomer(new List<FilterInfo> { new FilterInfo { Spec = "FranchiseGroup", Value = customer.RegisterBy.FranchiseGroupId.ToString() },
                                                                            new FilterInfo { Spec = "BranchOfficeList", Value = customer.RegisterById.ToString() } }));
                var birthdays = new FilterInfo { Spec = "Birthday", Value = new DateTime(2031, 3, 10).Ticks + "," + new DateTime(2031, 3, 20).Ticks };
                Assert.Equal(1, service.CountCustomer(new List<FilterInfo> { birthdays, byOffice[0] }));
                birthdays.Value = new DateTime(2031, 4, 10).Ticks + "," + new DateTime(2031, 4, 20).Ticks;
                Assert.Equal(0, service.CountCustomer(new List<FilterInfo> { birthdays, byOffice[0] }));

                // WithEmail takes no value. IdList narrows the result to this customer.
                var mailing = service.GetCustomerForMailing(new List<FilterInfo> { new FilterInfo { Spec = "WithEmail" }, new FilterInfo { Spec = "IdList", Value = customer.Id.ToString() } })
                    .ToList().Select(c => c.AdaptToCustomerForMailingDto()).Single();
                Assert.Equal(("41000006@correo.com", "Lucía", customer.Id), (mailing.Email, mailing.FirstName, mailing.Id));
            }
        }

        [Fact]
        public void GiftPointsAreGivenToManyEmployeesThroughTheCallersCustomerService()
        {
            using (var context = database.NewContext())
            {
                var service = new GroupService(context);
                // employee is a customer whose serie is later also used to add a group staff
                // member. other is a customer with no such staff member.
                var employee = NewCustomer(context, users, "CU6", "41000007");
                var other = NewCustomer(context, users, "CU6B", "41000008");
                var staff = service.AddGroupStaff(new GroupStaffSaveDto { StaffRoleCode = CodeConst.StaffRole.GroupEmployee.Code, Roles = new List<string>(), Staff = StaffTests.NewStaffDto("41000007") }, users);
                var customers = new CustomerApplicationService(new CustomerService(context));

                var result = service.MasivePointsAsignment(new MasiveEmployeePointsAsignationDto
                {
                    MasivePoints = 50, EmployeePointsAsignation = new List<EmployeePointsAsignationDto> { new EmployeePointsAsignationDto { CustomerId = employee.Id } }
                }, customers);
                Assert.NotNull(result.LastDateMasiveAsignment);
                Assert.NotNull(result.EmployeePointsAsignation.Single().LastDateAsignment);
                Assert.Equal(staff.Id, employee.Id);
                Assert.Equal(50, new CustomerService(context).GetCustomerPointsLog(employee.Id).Single(l => l.EventTypeCode == CodeConst.EventType.AsignPointsToEmployee.Code).Points);

                // other is a customer but not a group staff member.
                Assert.Equal(BusinessRulesCode.GroupStaffNotExists.Code, Assert.Throws<BusinessRulesException>(() => service.MasivePointsAsignment(new MasiveEmployeePointsAsignationDto
                {
                    MasivePoints = 50, EmployeePointsAsignation = new List<EmployeePointsAsignationDto> { new EmployeePointsAsignationDto { CustomerId = other.Id } }
                }, customers)).Code);
                // A group employee whose serie 41000009 belongs to no customer, so there is no one
                // to give points to.
                var notCustomer = service.AddGroupStaff(new GroupStaffSaveDto { StaffRoleCode = CodeConst.StaffRole.GroupEmployee.Code, Roles = new List<string>(), Staff = StaffTests.NewStaffDto("41000009") }, users);
                Assert.Equal(BusinessRulesCode.CustomerNotExists.Code, Assert.Throws<BusinessRulesException>(() => service.MasivePointsAsignment(new MasiveEmployeePointsAsignationDto
                {
                    MasivePoints = 50, EmployeePointsAsignation = new List<EmployeePointsAsignationDto> { new EmployeePointsAsignationDto { CustomerId = notCustomer.Id, PointsToAsign = 5 } }
                }, customers)).Code);
            }
        }
    }
}
