/*
 * Integration tests for exchange options and customer point exchanges against the shared test
 * database. Static helpers build articles, options, customers with a given point balance and
 * exchange requests, and ExchangeTests reuses the helpers of FranchiseTests, StaffTests and
 * CustomerRegistrationTests to set up a customer. Each test opens several DataContexts in turn, so
 * a later block reads what an earlier one saved rather than tracked objects. Names and tags carry
 * test-specific suffixes because all classes in the collection write into the same database for
 * the whole run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext;
using ExchangeOption = VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext.ExchangeOption;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Service.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Service.ExchangeOptionContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class ExchangeTests
    {
        private readonly Database database;
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own in-memory login
        /// store while the database stays shared.
        /// </summary>
        private readonly InMemoryUserManagementService users = new InMemoryUserManagementService();

        public ExchangeTests(Database database)
        {
            this.database = database;
        }

        internal static Product NewArticle(DataContext context, string name)
        {
            // Each article gets its own new product group with 0 points; ApplyChanges saves right
            // away so product.Id is set when the caller uses it.
            var product = new Product { Name = name, Points = 0, ProductGroup = new ProductGroup { Name = "Canjes", Description = "Artículos de canje" } };
            context.GetView<Product, int>().Add(product);
            context.ApplyChanges();
            return product;
        }

        internal static ExchangeOptionDto NewOptionDto(string name, int points, params int[] articleIds)
        {
            // The validity window runs from yesterday to 30 days ahead so activation doesn't fail
            // as expired, and all given articles go into one group with Amount 1.
            return new ExchangeOptionDto
            {
                Name = name, Description = " opción " + name, Points = points, ValidSinceDate = DateTime.Today.AddDays(-1), ValidToDate = DateTime.Today.AddDays(30),
                Groups = new List<ExchangeOptionGroupDto> { new ExchangeOptionGroupDto { Amount = 1, Details = articleIds.Select(a => new ExchangeOptionDetailDto { ArticleId = a }).ToList() } }
            };
        }

        /// <summary>An activated exchange option of the given points with one article.</summary>
        internal static ExchangeOption NewActiveOption(DataContext context, string name, int points, int articleId)
        {
            var service = new ExchangeOptionService(context);
            var option = service.AddExchangeOption(NewOptionDto(name, points, articleId));
            // Activation is driven by a DTO holding only the Id; the returned object is the one
            // AddExchangeOption gave back, not reloaded after activation.
            service.ActivateExchangeOption(new ExchangeOptionDto { Id = option.Id });
            return option;
        }

        /// <summary>A registered customer (20 bonus points for the extra data) given the points asked, and its branch office.</summary>
        internal static Customer NewCustomerWithPoints(DataContext context, IUserManagementApplicationService users, string tag, string uidSerie, int points)
        {
            // Builds a franchise group, a branch office coded "BO-" plus the tag, and a staff
            // member whose document number is uidSerie with its first digit replaced by 2, e.g.
            // "33100100" becomes "23100100", so it differs from the customer's.
            var group = FranchiseTests.NewGroup(context, users, "FG-" + tag);
            FranchiseTests.NewOffice(context, group.Id, "BO-" + tag);
            var staff = StaffTests.NewFranchiseStaff(context, users, group.Id, "2" + uidSerie.Substring(1));
            var service = new CustomerService(context);
            var customer = service.AddCustomer(CustomerRegistrationTests.NewCustomerDto(uidSerie, Cards.NewNumber(), "BO-" + tag, users.GetUser(staff.UserId.Value).UserName), users);
            // The new customer is saved before points are added to it.
            context.ApplyChanges();
            // Registration already gives 20 points, so the gift tops up the rest: asking for 1000
            // gifts 980.
            service.AddCustomerPoints(customer.Id, CodeConst.EventType.GiftToCustomer.Code, points - 20);
            return customer;
        }

        internal static ExchangeDto NewExchangeDto(Customer customer, params ExchangeOption[] options)
        {
            // Each chosen option gets a fresh Guid key so detail lines can point at it; passing
            // the same option twice yields two separate entries.
            var taken = options.Select(o => new ExchangeExchangeOptionDto { Id = Guid.NewGuid(), ExchangeOptionId = o.Id }).ToList();
            // The customer's RegisterById is used as the branch office, and detail i takes the
            // first article of option i's first group and links to taken[i].
            return new ExchangeDto
            {
                BranchOfficeId = customer.RegisterById, CustomerId = customer.Id, CustomerCardId = customer.ActiveCard.Id, ExchangeExchangeOptions = taken,
                Detail = options.Select((o, i) => new ExchangeDetailDto { Amount = 1, ArticleId = o.Groups.First().Details.First().ArticleId, ExchangeExchangeOptionId = taken[i].Id }).ToList()
            };
        }

        [Fact]
        public void ExchangeOptionIsAddedModifiedActivatedDeactivatedFoundPagedAndCounted()
        {
            using (var context = database.NewContext())
            {
                var service = new ExchangeOptionService(context);
                var mug = NewArticle(context, "Taza");
                var cap = NewArticle(context, "Gorra");
                var pen = NewArticle(context, "Birome");
                var option = service.AddExchangeOption(NewOptionDto("  taza o gorra EO1", 300, mug.Id, cap.Id));
                // The name is trimmed and its first letter upper-cased: "  taza o gorra EO1"
                // becomes "Taza o gorra EO1".
                Assert.Equal("Taza o gorra EO1", option.Name);
                Assert.Equal(new[] { mug.Id, cap.Id }, option.Groups.Single().Details.Select(d => d.ArticleId));

                // Modification works from the DTO of the stored option: points go to 350, the
                // first group keeps only the mug with Amount 2, and a second group with the pen is
                // added.
                var dto = service.GetExchangeOption(option.Id).AdaptToExchangeOptionDto();
                dto.Points = 350;
                dto.Groups[0].Amount = 2;
                dto.Groups[0].Details.RemoveAt(1);
                dto.Groups.Add(new ExchangeOptionGroupDto { Amount = 1, Details = new List<ExchangeOptionDetailDto> { new ExchangeOptionDetailDto { ArticleId = pen.Id } } });
                service.ModifyExchangeOption(dto);
            }
            using (var context = database.NewContext())
            {
                var service = new ExchangeOptionService(context);
                // FullSearch matches "gorra eo1" regardless of case even though the cap article
                // was removed, because the name still holds it; Single relies on the name being
                // unique in the database.
                var option = service.QueryExchangeOption(1, 10, new List<SortInfo> { new SortInfo { Field = "Name", Direction = OrderDirection.Ascending } },
                                                         new FilterInfo { Spec = "FullSearch", Value = "gorra eo1" }).Single();
                Assert.Equal(350, option.Points);
                // Sorting groups by Amount descending gives the mug group (2) before the pen group
                // (1).
                Assert.Equal(new[] { "2:Taza", "1:Birome" }, option.Groups.OrderByDescending(g => g.Amount).Select(g => g.Amount + ":" + g.Details.Single().Article.Name));

                Assert.True(service.ActivateExchangeOption(new ExchangeOptionDto { Id = option.Id }));
                // The Active filter takes a serialized time zone as its value, here UTC.
                var active = new FilterInfo { Spec = "Active", Value = TimeZoneInfo.Utc.ToSerializedString() };
                Assert.Contains(service.QueryExchangeOption(1, 100, new List<SortInfo>(), active), o => o.Id == option.Id);
                // The active count is captured rather than fixed because other tests in the shared
                // database also leave options active.
                var activeCount = service.CountExchangeOption(active);
                // SumPoints adds one option's points per listed id, duplicates included, and id 0
                // adds nothing: 350 + 350 = 700.
                Assert.Equal(350 + 350, service.SumPoints(new List<int> { option.Id, option.Id, 0 }));

                var toDeactivate = option.AdaptToExchangeOptionDto();
                // The stored note comes back trimmed and capitalized: "sin stock " becomes "Sin
                // stock".
                toDeactivate.DeactivateNote = "sin stock ";
                Assert.True(service.DeactivateExchangeOption(toDeactivate));
                Assert.Equal(activeCount - 1, service.CountExchangeOption(active));
                Assert.Equal("Sin stock", service.GetExchangeOption(option.Id).DeactivateNote);
            }
        }

        [Fact]
        public void CustomerExchangesPointsForOptionsAndTheInvalidationReturnsThem()
        {
            Guid customerId;
            int exchangeId, mugId, capId;
            using (var context = database.NewContext())
            {
                // The customer ends with 1000 points; the two options cost 300 and 450.
                customerId = NewCustomerWithPoints(context, users, "EX1", "33100100", 1000).Id;
                mugId = NewActiveOption(context, "Taza X1", 300, NewArticle(context, "Taza X1").Id).Id;
                capId = NewActiveOption(context, "Gorra X1", 450, NewArticle(context, "Gorra X1").Id).Id;
            }
            using (var context = database.NewContext())
            {
                var customer = new CustomerService(context).GetCustomer(customerId);
                var options = new ExchangeOptionService(context);
                var mug = options.GetExchangeOption(mugId);
                var cap = options.GetExchangeOption(capId);
                // Exchanging both options costs 300 + 450 = 750, logged as a negative entry of
                // -750.
                var exchange = new ExchangeService(context).AddExchange(NewExchangeDto(customer, mug, cap));
                exchangeId = exchange.Id;
                Assert.Equal(-750, exchange.PointsLog.Points);
            }
            using (var context = database.NewContext())
            {
                var customer = new CustomerService(context).GetCustomer(customerId);
                // Read in a new context: 1000 - 750 = 250 points remain.
                Assert.Equal(250, customer.Points);
                var exchange = customer.Exchanges.Single();
                Assert.Equal(2, exchange.ExchangeOption.Count);
                Assert.Equal(new[] { "Gorra X1", "Taza X1" }, exchange.Detail.Select(d => d.Article.Name).OrderBy(n => n));

                // Invalidation needs the exchange id, the customer's document type and number, and
                // the branch office; a lowercase "dni" is accepted here.
                var invalidated = new ExchangeService(context).InvalidateExchange(exchangeId, "dni", "33100100", customer.RegisterById);
                // The invalidation log returns the full 750, which the next context sees as the
                // balance back at 1000.
                Assert.Equal(750, invalidated.InvalidatedPointsLog.Points);
            }
            using (var context = database.NewContext())
                Assert.Equal(1000, new CustomerService(context).GetCustomer(customerId).Points);
        }

        [Fact]
        public void ExchangeOptionRulesAnswerWithTheirCodes()
        {
            using (var context = database.NewContext())
            {
                var service = new ExchangeOptionService(context);
                var article = NewArticle(context, "Llavero EO2");
                // NewOptionDto leaves Id unset, so modifying it finds no stored option.
                Assert.Equal(BusinessRulesCode.ExchangeOptionNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ModifyExchangeOption(NewOptionDto("ninguna", 1, article.Id))).Code);
                Assert.Equal(BusinessRulesCode.ExchangeOptionNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ActivateExchangeOption(new ExchangeOptionDto { Id = -1 })).Code);

                var option = service.AddExchangeOption(NewOptionDto("llavero EO2", 80, article.Id)).AdaptToExchangeOptionDto();
                // An option that was added but never activated can't be deactivated.
                Assert.Equal(BusinessRulesCode.ExchangeOptionCanNotDeactivate.Code,
                    Assert.Throws<BusinessRulesException>(() => service.DeactivateExchangeOption(option)).Code);
                // Once a deactivation date is set, the missing note is reported instead of the
                // not-activated error.
                option.DeactivateNote = null;
                option.DeactivatedDate = DateTimeOffset.UtcNow;
                Assert.Equal(BusinessRulesCode.ExchangeOptionDeactivateNote.Code,
                    Assert.Throws<BusinessRulesException>(() => service.DeactivateExchangeOption(option)).Code);

                // The second activation of the same option fails as already activated.
                Assert.True(service.ActivateExchangeOption(option));
                Assert.Equal(BusinessRulesCode.ExchangeOptionActivated.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ActivateExchangeOption(option)).Code);
                option.DeactivateNote = "fin";
                service.DeactivateExchangeOption(option);
                // A deactivated option can't be activated again.
                Assert.Equal(BusinessRulesCode.ExchangeOptionCanNotActivate.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ActivateExchangeOption(option)).Code);

                // An option whose whole validity window is in the past is still accepted by
                // AddExchangeOption; only activation rejects it as expired.
                var expired = NewOptionDto("vencida EO2", 80, article.Id);
                expired.ValidSinceDate = DateTime.Today.AddDays(-10);
                expired.ValidToDate = DateTime.Today.AddDays(-1);
                Assert.Equal(BusinessRulesCode.ExchangeOptionExpired.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ActivateExchangeOption(service.AddExchangeOption(expired).AdaptToExchangeOptionDto())).Code);
            }
        }

        [Fact]
        public void ExchangeAndInvalidationRulesAnswerWithTheirCodes()
        {
            Guid customerId;
            int optionId;
            using (var context = database.NewContext())
            {
                // 250 points against a 200-point option leaves room for exactly one exchange.
                customerId = NewCustomerWithPoints(context, users, "EX2", "33200200", 250).Id;
                optionId = NewActiveOption(context, "Remera X2", 200, NewArticle(context, "Remera X2").Id).Id;
            }
            using (var context = database.NewContext())
            {
                var service = new ExchangeService(context);
                var customer = new CustomerService(context).GetCustomer(customerId);
                var option = new ExchangeOptionService(context).GetExchangeOption(optionId);
                Assert.Equal(BusinessRulesCode.CustomerPointsNotEnoughForExchange.Code,
                    Assert.Throws<BusinessRulesException>(() => service.AddExchange(NewExchangeDto(customer, option, option))).Code);
                // This exchange leaves 50 points; its date is then moved two days back on the
                // tracked entity and saved, so invalidating it is out of date.
                var late = service.AddExchange(NewExchangeDto(customer, option));
                late.ExchangeDate = DateTimeOffset.UtcNow.AddDays(-2);
                context.ApplyChanges();
                Assert.Equal(BusinessRulesCode.InvalidatingOperationOutOfDate.Code,
                    Assert.Throws<BusinessRulesException>(() => service.InvalidateExchange(late.Id, "DNI", "33200200", customer.RegisterById)).Code);

                // A 200-point gift brings the balance back to 250 so one more exchange fits.
                new CustomerService(context).AddCustomerPoints(customerId, CodeConst.EventType.GiftToCustomer.Code, 200);
                var exchange = service.AddExchange(NewExchangeDto(customer, option));
                // Each failing call below changes one input of an otherwise valid invalidation:
                // unknown exchange id, unknown branch office, and a document number one digit off.
                Assert.Equal(BusinessRulesCode.ExchangeNotValid.Code,
                    Assert.Throws<BusinessRulesException>(() => service.InvalidateExchange(-1, "DNI", "33200200", customer.RegisterById)).Code);
                Assert.Equal(BusinessRulesCode.BranchOfficeNotValid.Code,
                    Assert.Throws<BusinessRulesException>(() => service.InvalidateExchange(exchange.Id, "DNI", "33200200", Guid.NewGuid())).Code);
                Assert.Equal(BusinessRulesCode.CustomerNotValid.Code,
                    Assert.Throws<BusinessRulesException>(() => service.InvalidateExchange(exchange.Id, "DNI", "33200201", customer.RegisterById)).Code);
                service.InvalidateExchange(exchange.Id, "DNI", "33200200", customer.RegisterById);
                // A successful invalidation can't be repeated.
                Assert.Equal(BusinessRulesCode.InvalidateOfInvalidatedOperation.Code,
                    Assert.Throws<BusinessRulesException>(() => service.InvalidateExchange(exchange.Id, "DNI", "33200200", customer.RegisterById)).Code);
            }
        }
    }
}
