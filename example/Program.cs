using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.CodeTable;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Solution.SmartLoyalty.Domain.CalendarContext;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.LoggContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.CalendarContext;
using VallaLio.Solution.SmartLoyalty.Service.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Service.FranchiseContext;

namespace VallaLio.Solution.SmartLoyalty.Example
{
    /// <summary>
    /// One short pass through the library's services, on the database that SMARTLOYALTY_DB names.
    /// </summary>
    internal static class Program
    {
        private class ExampleService : DomainService
        {
            public ExampleService(IDataContext context) : base(context) { }
        }

        private static void Main()
        {
            using (var context = new DataContext(typeof(Calendar).Assembly))
            {
                context.Database.EnsureDeleted();
                context.EnsureCreated();

                var calendar = new CalendarService(context);
                calendar.AddCalendar(new CalendarDto { CalendarDate = new DateTime(2027, 7, 9), CalendarDateType = "Holiday", HolidayNote = "Día de la Independencia" });
                calendar.AddCalendar(new CalendarDto { CalendarDate = new DateTime(2027, 12, 25), CalendarDateType = "Holiday", HolidayNote = "Navidad" });
                foreach (var day in calendar.QueryCalendarSinceTo(new DateTime(2027, 1, 1), new DateTime(2027, 12, 31)).OrderBy(c => c.CalendarDate))
                    Console.WriteLine("Holiday: {0:yyyy-MM-dd} {1}", day.CalendarDate, day.HolidayNote);

                var logg = new ExampleService(context).Trace(new CodeItem { Code = "ExampleRun", Name = "Example", Description = "The example ran" },
                                                             new Dictionary<string, string> { { "Holidays", "2" } });
                context.ApplyChanges(false);
                var stored = new LoggService(context).GetLogg(logg.Id);
                Console.WriteLine("Logg {0}: {1}", stored.Id, stored.OperationCode);
                Console.WriteLine(stored.OperationDetail);

                // The caller hands in its user management service (here the in-memory stand-in).
                var users = new InMemoryUserManagementService();
                var franchise = new FranchiseService(context);
                var group = franchise.AddFranchiseGroup(new FranchiseGroupSaveDto
                {
                    Code = "SUR", Name = "franquicias del sur", Email = "admin@sur.com.ar", Phones = new List<PhoneDto>()
                }, users);
                var office = franchise.AddBranchOffice(new BranchOfficeDto
                {
                    Code = "SUR-01", Name = "bahía blanca centro", FranchiseGroupId = group.Id,
                    Phones = new List<PhoneDto> { new PhoneDto { CountryCode = "54", AreaCode = "291", Number = "455-1234", Name = "mostrador" } }
                });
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
                var customer = customers.AddCustomer(new CustomerAddDto
                {
                    Person = new PersonDto { UidCode = "DNI", UidSerie = "33111222", FirstName = "Lucía", LastName = "Sosa", Email = "lucia@correo.com", BirthDate = new DateTime(1988, 4, 2), GenderCode = "F" },
                    BranchOfficeCode = office.Code, CardNumber = "6042000000000015", FormDate = DateTime.Today, NonMandatoryData = true,
                    UserNameEnrolled = users.GetUser(seller.UserId.Value).UserName
                }, users);
                context.ApplyChanges();
                var customerDto = customers.GetCustomer(customer.Id).AdaptToCustomerDto();
                Console.WriteLine("Customer {0} {1} ({2} {3}), card {4}, points {5}",
                                  customerDto.Person.FirstName, customerDto.Person.LastName, customerDto.Person.UidCode, customerDto.Person.UidSerie,
                                  customerDto.Card.Number, customerDto.Points);
            }
        }
    }
}
