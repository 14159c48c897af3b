// Stand-in for EF6's System.Data.Objects.EntityFunctions, which .NET 10 lacks; the data context translates
// DiffDays in queries to MariaDB's DATEDIFF.
using System;

namespace System.Data.Objects
{
    public static class EntityFunctions
    {
        /// <summary>Days from dateValue1 to dateValue2.</summary>
        public static int? DiffDays(DateTime? dateValue1, DateTime? dateValue2)
        {
            if (!dateValue1.HasValue || !dateValue2.HasValue) return null;
            return (int)(dateValue2.Value.Date - dateValue1.Value.Date).TotalDays;
        }
    }
}
