/*
 * Entity with an int key pairing a Sale with a point count, a card number, CustomerUidCode and
 * CustomerUidSerie, and an optional CustomerCard link through the nullable CardId.
 */
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.SaleContext
{
    public class SalePendingAffiliate : Entity<int>
    {
        public string CardNumber { get; set; }
        public string CustomerUidCode { get; set; }
        public string CustomerUidSerie { get; set; }

        public virtual Sale Sale { get; set; }

        public int Points { get; set; }

        public int? CardId { get; set; }
        public virtual CustomerCard Card { get; set; }
    }
}
