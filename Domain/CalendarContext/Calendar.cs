/*
 * Entity holding a calendar date with a date-type string and a holiday note, taking its identity
 * from EntityAutoInc.
 */
using VallaLio.Seed.NLayer.Domain;
using System;

namespace VallaLio.Solution.SmartLoyalty.Domain.CalendarContext
{
    /// <summary>
    /// Represents a calendar.
    /// </summary>
    public class Calendar : EntityAutoInc
    {
        public DateTime CalendarDate { get; set; }
        public string CalendarDateType { get; set; }
        public string HolidayNote { get; set; }
    }
}
