using System;

namespace VallaLio.Solution.SmartLoyalty.Service.BaseDto
{
    /// <summary>
    /// Data of a staff member
    /// </summary>
    public class StaffDto
    {
        public Guid Id { get; set; }
        /// <summary>
        /// The staff member has its own Guid, apart from the person's Guid.
        /// </summary>
        public PersonDto Person { get; set; }
    }
}
