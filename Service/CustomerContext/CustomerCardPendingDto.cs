using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// Data of a card handed to a person who is not yet an affiliated customer
    /// </summary>
    public class CustomerCardPendingDto
    {
        /// <summary>
        /// Refers to the card by its number and to the branch office by Guid.
        /// </summary>
        public int Id { get; set; }
        public string CardNumber { get; set; }
        public Guid BranchOfficeId { get; set; }
        public string UidCode { get; set; }
        public string UidSerie { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// WebCode is a separate string from the card number and the identity codes.
        /// </summary>
        public string WebCode { get; set; }
    }
}
