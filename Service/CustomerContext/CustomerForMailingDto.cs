using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// Contact data of a customer for mailing
    /// </summary>
    public class CustomerForMailingDto
    {
        /// <summary>
        /// Holds only the id, e-mail and names, with no card, points or address.
        /// </summary>
        public Guid Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
