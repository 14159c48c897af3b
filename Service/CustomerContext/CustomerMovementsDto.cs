/*
 * Repeats the customer fields of CustomerPointsBalanceDto and adds two lists, one of point
 * movements and one of sale or exchange movements; it does not inherit from that class and has no
 * logic.
 */
using System;
using System.Collections.Generic;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// A customer with the movements of his points, sales and exchanges
    /// </summary>
    public class CustomerMovementsDto
    {
        public Guid Id { get; set; }
        public PersonDto Person { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public DateTime FormDate { get; set; }
        public bool NonMandatoryData { get; set; }
        public Guid RegisterById { get; set; }
        public Guid UserId { get; set; }
        public int Points { get; set; }
        public DateTimeOffset? DeactivateDate { get; set; }
        /// <summary>
        /// Both lists are null until a caller assigns them.
        /// </summary>
        public List<PointsMovementsDto> PointsMovements { get; set; }
        public List<SaleBuyMovementsDto> SaleBuyMovements { get; set; }
    }
}
