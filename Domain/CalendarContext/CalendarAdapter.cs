/*
 * Extension method that maps a Calendar entity to a CalendarDto, copying its Id, date, date type
 * and holiday note one field at a time.
 */
using VallaLio.Solution.SmartLoyalty.Service.CalendarContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.CalendarContext
{
    internal static class CalendarAdapter
    {
        public static CalendarDto AdaptToCalendarDto(this Calendar entity)
        {
            // Returns null for a null entity rather than throwing.
            if (entity == null)
                return null;

            CalendarDto dto = new CalendarDto();
            dto.Id = entity.Id;
            dto.CalendarDate = entity.CalendarDate;
            dto.CalendarDateType = entity.CalendarDateType;
            dto.HolidayNote = entity.HolidayNote;

            return dto;
        }
    }
}
