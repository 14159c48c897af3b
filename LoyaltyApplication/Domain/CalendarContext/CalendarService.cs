/*
 * Creates and looks up Calendar rows through the IDataContext it is given. AddCalendar builds the
 * entity with NewCalendar, adds it to the view and applies changes at once; NewCalendar alone only
 * builds it. Dates are cut to midnight both on write and on query, so lookups match by day.
 */
using System;
using System.Collections.Generic;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Service.CalendarContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.CalendarContext
{
    internal class CalendarService
    {
        private readonly IDataContext context;

        public CalendarService(IDataContext context)
        {
            this.context = context;
        }

        IDataView<Calendar, Int32> ViewCalendar { get { return context.GetView<Calendar, Int32>(); } }

        public Calendar AddCalendar(CalendarDto calendarInfo)
        {
            Calendar calendar = NewCalendar(calendarInfo);
            ViewCalendar.Add(calendar);
            context.ApplyChanges();

            return calendar;
        }

        public Calendar NewCalendar(CalendarDto calendarInfo)
        {
            return new Calendar
            {
                CalendarDate = calendarInfo.CalendarDate.Date,
                CalendarDateType = calendarInfo.CalendarDateType,
                HolidayNote = calendarInfo.HolidayNote
            };
        }

        public IEnumerable<Calendar> QueryCalendar(DateTime calendarDate)
        {
            // Both sides compare day only: a query for 15:30 on some day is reduced to midnight
            // and matches the row NewCalendar stored for that day.
            return ViewCalendar.Query(r => r.CalendarDate.Equals(calendarDate.Date));
        }
    }
}
