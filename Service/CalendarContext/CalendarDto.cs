using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CalendarContext
{
    /// <summary>
    /// Data of a calendar date
    /// </summary>
    public class CalendarDto
    {
        public int Id { get; set; }
        /// <summary>
        /// A plain DateTime with no offset, unlike the DateTimeOffset dates used elsewhere.
        /// </summary>
        public DateTime CalendarDate { get; set; }
        public string CalendarDateType { get; set; }
        public string HolidayNote { get; set; }
    }
}
