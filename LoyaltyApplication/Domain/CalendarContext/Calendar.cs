/*
 * Entity for one calendar day with an auto-incremented key, storing its date, a free-text date
 * type and a holiday note.
 */
using System;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.LoyaltyApplication.Domain.CalendarContext
{
    public class Calendar : EntityAutoInc
    {
        public DateTime CalendarDate
        {
            get;
            set;
        }

        public  string CalendarDateType
        {
            get;
            set;
        }

        public string HolidayNote
        {
            get;
            set;
        }
    }
}
