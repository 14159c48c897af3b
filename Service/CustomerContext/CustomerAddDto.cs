/*
 * Input for adding a customer: the person's data, a branch office code, a card number, the form
 * date and the enrolling user's name; it has no logic.
 */
using System;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// Data of a new customer
    /// </summary>
    public class CustomerAddDto
    {
        public PersonDto Person { get; set; }
        public string BranchOfficeCode { get; set; }
        public string CardNumber { get; set; }
        public DateTime FormDate { get; set; }
        public bool NonMandatoryData { get; set; }
        public string UserNameEnrolled { get; set; }
    }
}
