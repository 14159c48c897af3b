/*
 * Holds a customer with the person's data, one card, a points total, and creation and deactivation
 * dates; it has no logic.
 */
using System;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// Data of a customer
    /// </summary>
    public class CustomerDto
    {
        public Guid Id { get; set; }
        public PersonDto Person { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public DateTime FormDate { get; set; }
        public bool NonMandatoryData { get; set; }
        public Guid RegisterById { get; set; }
        public Guid UserId { get; set; }
        public CardDto Card { get; set; }
        public bool VisedAndFiled { get; set; }
        public int Points { get; set; }
        /// <summary>
        /// Only this date is nullable; CreatedDate and FormDate always hold a value, MinValue if
        /// never set.
        /// </summary>
        public DateTimeOffset? DeactivateDate { get; set; }
    }
}
