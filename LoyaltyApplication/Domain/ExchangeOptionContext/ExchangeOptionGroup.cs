/*
 * Groups the detail lines of one exchange option; each group belongs to one option and holds its
 * details as a collection.
 */
using VallaLio.Seed.NLayer.Domain;
using System.Collections.Generic;

namespace VallaLio.Solution.LoyaltyApplication.Domain.ExchangeOptionContext
{
    public class ExchangeOptionGroup : EntityAutoInc
    {
        public virtual ICollection<ExchangeOptionDetail> Details { get; set; }

        public int ExchangeOptionId { get; set; }
        public virtual ExchangeOption ExchangeOption { get; set; }
    }
}
