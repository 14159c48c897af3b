/*
 * Stores and reads calendar day entries through the data context's Calendar view, keyed by int.
 * Dates are cut to their midnight part both when an entry is built and in every query bound, so
 * entries compare by whole day. AddCalendar builds the entity with NewCalendar, adds it to the
 * view and then applies the context's pending changes. The query methods only build a predicate
 * and hand it to the view.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CalendarContext
{
    using VallaLio.Seed.NLayer.Domain;
    using VallaLio.Seed.NLayer.Data;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using VallaLio.Solution.SmartLoyalty.Service.CalendarContext;
    using System;

    internal class CalendarService
    {
        private readonly IDataContext context;

        public CalendarService(IDataContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Asked of the context on every access instead of being kept in a field.
        /// </summary>
        private IDataView<Calendar, int> ViewCalendar
        {
            get
            {
                return context.GetView<Calendar, int>();
            }
        }
        public Calendar AddCalendar(CalendarDto calendarInfo)
        {
            var calendar = NewCalendar(calendarInfo);
            ViewCalendar.Add(calendar);
            // Changes are applied here, after the add, while NewCalendar only builds the object in
            // memory.
            context.ApplyChanges(false);
            return calendar;
        }
        /// <summary>
        /// Builds an unsaved entity and drops the time of day, so an input at 14:30 is stored at
        /// 00:00 of the same day.
        /// </summary>
        public Calendar NewCalendar(CalendarDto calendarInfo)
        {
            return new Calendar()
            {
                CalendarDate = calendarInfo.CalendarDate.Date,                
                CalendarDateType = calendarInfo.CalendarDateType,
                HolidayNote = calendarInfo.HolidayNote
            };
        }
        public IEnumerable<Calendar> QueryCalendarSince(DateTime sinceDate)
        {
            // Kept as an Expression rather than a delegate, so the view's Query receives an
            // expression tree.
            Expression<Func<Calendar, bool>> predicate = r => 
                r.CalendarDate >= sinceDate.Date;
            return ViewCalendar.Query(predicate);
        }
        public IEnumerable<Calendar> QueryCalendarSinceTo(DateTime sinceDate, DateTime toDate)
        {
            // Both bounds are inclusive and cut to the day; when sinceDate falls after toDate,
            // nothing can match.
            Expression<Func<Calendar, bool>> predicate = r => 
                r.CalendarDate >= sinceDate.Date && r.CalendarDate <= toDate.Date;
            return ViewCalendar.Query(predicate);
        }
        public IEnumerable<Calendar> QueryCalendarDay(DateTime date)
        {
            Expression<Func<Calendar, bool>> predicate = r =>
                r.CalendarDate == date.Date;
            return ViewCalendar.Query(predicate);
        }



    }

}
