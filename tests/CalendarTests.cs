/*
 * Checks the calendar service on the shared test database. Three holidays are saved through one
 * context, then read back by single day, from a day onward and between two days, and each lookup
 * is expected to ignore the time of day.
 */
using System;
using System.Linq;
using VallaLio.Solution.SmartLoyalty.Domain.CalendarContext;
using VallaLio.Solution.SmartLoyalty.Service.CalendarContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class CalendarTests
    {
        private readonly Database database;

        public CalendarTests(Database database)
        {
            this.database = database;
        }

        [Fact]
        public void HolidaysAreAddedAndLookedUpByDaySinceAndRange()
        {
            using (var context = database.NewContext())
            {
                var service = new CalendarService(context);
                service.AddCalendar(new CalendarDto { CalendarDate = new DateTime(2031, 5, 25, 18, 30, 0), CalendarDateType = "H", HolidayNote = "Revolución de Mayo" });
                service.AddCalendar(new CalendarDto { CalendarDate = new DateTime(2031, 7, 9), CalendarDateType = "H", HolidayNote = "Independencia" });
                service.AddCalendar(new CalendarDto { CalendarDate = new DateTime(2031, 12, 25), CalendarDateType = "H", HolidayNote = "Navidad" });

                var day = service.QueryCalendarDay(new DateTime(2031, 5, 25, 9, 0, 0)).Single();
                // The holiday stored at 18:30 is found by a 09:00 lookup and comes back with its
                // time cut to midnight.
                Assert.Equal(new DateTime(2031, 5, 25), day.CalendarDate);
                Assert.Equal("Revolución de Mayo", day.HolidayNote);
                Assert.Empty(service.QueryCalendarDay(new DateTime(2031, 5, 26)));

                // A start at 23:00 on the Independencia day still includes that holiday, while
                // Revolución de Mayo drops out. The names are sorted because the order of the
                // result is not asserted.
                Assert.Equal(new[] { "Independencia", "Navidad" },
                             service.QueryCalendarSince(new DateTime(2031, 7, 9, 23, 0, 0)).Select(c => c.HolidayNote).OrderBy(n => n));
                // Both bounds count: the range returns the holidays on its first and last day, and
                // Navidad stays outside.
                Assert.Equal(new[] { "Independencia", "Revolución de Mayo" },
                             service.QueryCalendarSinceTo(new DateTime(2031, 5, 25), new DateTime(2031, 7, 9)).Select(c => c.HolidayNote).OrderBy(n => n));
            }
        }
    }
}
