using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.ExchangeOptionContext
{
    /// <summary>
    /// A group of articles of an exchange option
    /// </summary>
    public class ExchangeOptionGroupDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Amount belongs to the whole group, not to each detail article.
        /// </summary>
        public int Amount { get; set; }
        public List<ExchangeOptionDetailDto> Details { get; set; }
    }
}
