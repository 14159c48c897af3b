using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// A person who lives outside the covered locations
    /// </summary>
    public class CustomerOutOfRangeDto
    {
        public Guid Id { get; set; }
        public DateTimeOffset ActivatedDate { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Only the location id is kept, not a full address.
        /// </summary>
        public int LocationId { get; set; }
    }
}
