using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.CodeTable;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Solution.SmartLoyalty.Domain.CalendarContext;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.LoggContext;
using VallaLio.Solution.SmartLoyalty.Service.CalendarContext;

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
                context.Database.EnsureCreated();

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
            }
        }
    }
}
