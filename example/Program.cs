/*
 * Runs one scripted pass over the loyalty services on a freshly recreated database, using two
 * separate data contexts. The first context seeds holidays, a trace log entry, a franchise group
 * with a branch office and a seller, and a customer with a card. In that first context the
 * customer buys two coffees. Only the customer id, the office id and the coffee product cross into
 * the second context, where an exchange option is created and redeemed and a one-day report is
 * printed. Each service is built on the context it shares, and reads that follow an add rely on
 * the ApplyChanges calls placed between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.CodeTable;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Solution.SmartLoyalty.Domain.CalendarContext;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Domain.ReportContext;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.LoggContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.CalendarContext;
using VallaLio.Solution.SmartLoyalty.Service.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Service.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Service.ExchangeOptionContext;
using VallaLio.Solution.SmartLoyalty.Service.ProductContext;
using VallaLio.Solution.SmartLoyalty.Service.SaleContext;
using VallaLio.Solution.SmartLoyalty.Service.FranchiseContext;

namespace VallaLio.Solution.SmartLoyalty.Example
{
    /// <summary>
    /// One short pass through the library's services, on the database that SMARTLOYALTY_DB names.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Gives Trace a concrete DomainService over the shared context without tying the log entry
        /// to any particular business service.
        /// </summary>
        private class ExampleService : DomainService
        {
            public ExampleService(IDataContext context) : base(context) { }
        }

        private static void Main()
        {
            // Declared outside both using blocks so the second context can reuse what the first
            // one created after that first context is disposed.
            Guid customerId, officeId;
            Product coffee;
            // The context is given the assembly that holds the domain entities, Calendar's
            // assembly.
            using (var context = new DataContext(typeof(Calendar).Assembly))
            {
                // Dropping and recreating the database makes each run start empty, so the calendar
                // query and the report see only this run's rows.
                context.Database.EnsureDeleted();
                context.EnsureCreated();

                var calendar = new CalendarService(context);
                calendar.AddCalendar(new CalendarDto { CalendarDate = new DateTime(2027, 7, 9), CalendarDateType = "Holiday", HolidayNote = "Día de la Independencia" });
                calendar.AddCalendar(new CalendarDto { CalendarDate = new DateTime(2027, 12, 25), CalendarDateType = "Holiday", HolidayNote = "Navidad" });
                // The range covers the whole year, so both holidays are returned, and OrderBy
                // fixes the printed order instead of relying on the query's.
                foreach (var day in calendar.QueryCalendarSinceTo(new DateTime(2027, 1, 1), new DateTime(2027, 12, 31)).OrderBy(c => c.CalendarDate))
                    Console.WriteLine("Holiday: {0:yyyy-MM-dd} {1}", day.CalendarDate, day.HolidayNote);

                // The CodeItem supplies the operation code that is printed back, and the
                // dictionary carries extra detail for the entry.
                var logg = new ExampleService(context).Trace(new CodeItem { Code = "ExampleRun", Name = "Example", Description = "The example ran" },
                                                             new Dictionary<string, string> { { "Holidays", "2" } });
                // The entry is saved before GetLogg looks it up by the Id it received.
                context.ApplyChanges(false);
                var stored = new LoggService(context).GetLogg(logg.Id);
                Console.WriteLine("Logg {0}: {1}", stored.Id, stored.OperationCode);
                Console.WriteLine(stored.OperationDetail);

                // The caller hands in its user management service (here the in-memory stand-in).
                var users = new InMemoryUserManagementService();
                var franchise = new FranchiseService(context);
                // The same users instance is passed here and used below to read the administrator
                // login, so both go through one user store.
                var group = franchise.AddFranchiseGroup(new FranchiseGroupSaveDto
                {
                    Code = "SUR", Name = "franquicias del sur", Email = "admin@sur.com.ar", Phones = new List<PhoneDto>()
                }, users);
                var office = franchise.AddBranchOffice(new BranchOfficeDto
                {
                    Code = "SUR-01", Name = "bahía blanca centro", FranchiseGroupId = group.Id,
                    Phones = new List<PhoneDto> { new PhoneDto { CountryCode = "54", AreaCode = "291", Number = "455-1234", Name = "mostrador" } }
                });
                // Only Id and ActivatedDate are sent. IsEnabledBranchOffice is queried after this
                // call, so the printed flag reflects the activation.
                franchise.ActivateBranchOffice(new BranchOfficeDto { Id = office.Id, ActivatedDate = DateTimeOffset.UtcNow });
                Console.WriteLine("Franchise group {0} '{1}', administrator login {2}", group.Code, group.Name, users.GetUser(group.UserId).UserName);
                Console.WriteLine("Branch office {0} '{1}' of {2}, enabled: {3}, phone {4}",
                                  office.Code, office.Name, office.FranchiseGroup.Code, franchise.IsEnabledBranchOffice(office.Id), office.Phones.Single().Number);

                // A seller of the branch office enrols a customer with a card.
                var seller = franchise.AddFranchiseStaff(new FranchiseStaffSaveDto
                {
                    FranchiseGroupId = group.Id, StaffRoleCode = "Seller", Roles = new List<string>(),
                    Staff = new StaffDto { Person = new PersonDto { UidCode = "DNI", UidSerie = "28444555", FirstName = "Mario", LastName = "Ruiz", Email = "mruiz@sur.com.ar", Phones = new List<PhoneDto>() } }
                }, users);
                var customers = new CustomerService(context);
                // The office is referenced by Code rather than Id. The enrolling user name comes
                // from the seller's account, and .Value throws if AddFranchiseStaff left the
                // seller without a UserId.
                var customer = customers.AddCustomer(new CustomerAddDto
                {
                    Person = new PersonDto { UidCode = "DNI", UidSerie = "33111222", FirstName = "Lucía", LastName = "Sosa", Email = "lucia@correo.com", BirthDate = new DateTime(1988, 4, 2), GenderCode = "F" },
                    BranchOfficeCode = office.Code, CardNumber = "6042000000000015", FormDate = DateTime.Today, NonMandatoryData = true,
                    UserNameEnrolled = users.GetUser(seller.UserId.Value).UserName
                }, users);
                // Pending changes are saved before GetCustomer reads the customer back and
                // AdaptToCustomerDto maps it.
                context.ApplyChanges();
                var customerDto = customers.GetCustomer(customer.Id).AdaptToCustomerDto();
                Console.WriteLine("Customer {0} {1} ({2} {3}), card {4}, points {5}",
                                  customerDto.Person.FirstName, customerDto.Person.LastName, customerDto.Person.UidCode, customerDto.Person.UidSerie,
                                  customerDto.Card.Number, customerDto.Points);

                // The customer buys two coffees at the branch office with the card: the products give the points.
                var products = new ProductService(context);
                var coffees = products.AddProductGroup(new ProductGroupDto { Name = "cafetería", Description = "bebidas calientes" });
                // Each coffee is worth 150 points and is marked ForSale. The sale below is the
                // only place this product's points are used in this run.
                coffee = products.AddProduct(new ProductDto { Name = "café con leche", Description = "taza grande", Points = 150, ProductGroupId = coffees.Id, ForSale = true, RetailingUnits = 1 });
                // CustomerCardId takes the card that was active just after enrolment. The points
                // shown come from the sale's PointsLog, not from a value worked out here.
                var sale = new SaleService(context).AddSale(new SaleAddDto
                {
                    BranchOfficeId = office.Id, CustomerId = customer.Id, CustomerCardId = customer.ActiveCard.Id, PaymentTypeCode = "Cash",
                    Detail = new List<SaleDetailDto> { new SaleDetailDto { ArticleId = coffee.Id, Amount = 2 } }, SalePromotions = new List<SalePromotionDto>()
                });
                Console.WriteLine("Sale {0} at {1}: {2} x {3}, earned {4} points", sale.Id, sale.BranchOffice.Code, sale.Detail.Single().Amount, coffee.Name, sale.PointsLog.Points);
                // Copied out because customer and office belong to the context that closes at the
                // end of this block.
                customerId = customer.Id;
                officeId = office.Id;
            }

            // A later request: the customer exchanges part of the points for a mug.
            using (var context = new DataContext(typeof(Calendar).Assembly))
            {
                var options = new ExchangeOptionService(context);
                // Costs 200 points and is valid from today for one month. Its one group asks for a
                // single unit of the coffee product, which links the option to an existing
                // article.
                var mug = options.AddExchangeOption(new ExchangeOptionDto
                {
                    Name = "taza", Description = "taza de cerámica", Points = 200, ValidSinceDate = DateTime.Today, ValidToDate = DateTime.Today.AddMonths(1),
                    Groups = new List<ExchangeOptionGroupDto> { new ExchangeOptionGroupDto { Amount = 1, Details = new List<ExchangeOptionDetailDto> { new ExchangeOptionDetailDto { ArticleId = coffee.Id } } } }
                });
                // The option is activated before the exchange that uses it is added.
                options.ActivateExchangeOption(new ExchangeOptionDto { Id = mug.Id });
                var customers = new CustomerService(context);
                // The line id is chosen here so the detail row can point at its option line
                // through ExchangeExchangeOptionId before anything is saved.
                var line = Guid.NewGuid();
                var exchange = new ExchangeService(context).AddExchange(new ExchangeDto
                {
                    BranchOfficeId = officeId, CustomerId = customerId, CustomerCardId = customers.GetCustomer(customerId).ActiveCard.Id,
                    ExchangeExchangeOptions = new List<ExchangeExchangeOptionDto> { new ExchangeExchangeOptionDto { Id = line, ExchangeOptionId = mug.Id } },
                    Detail = new List<ExchangeDetailDto> { new ExchangeDetailDto { Amount = 1, ArticleId = coffee.Id, ExchangeExchangeOptionId = line } }
                });
                // The balance is read after AddExchange, so it reflects both the sale and the
                // exchange.
                Console.WriteLine("Exchange {0}: {1} points for '{2}'; balance {3} points", exchange.Id, exchange.PointsLog.Points, mug.Name, customers.GetCustomer(customerId).Points);

                // Report001: customers, points earned by sales and points exchanged, by branch office, for today.
                var today = new DateTimeOffset(DateTime.UtcNow.Date, TimeSpan.Zero);
                var report = new ReportService(context).GetReport001(today, today);
                // ResultData is iterated as key and value pairs, and each total is printed under
                // its key.
                foreach (var total in report.ResultData)
                    Console.WriteLine("Report001 {0} = {1}", total.Key, total.Value);
            }
        }
    }
}
