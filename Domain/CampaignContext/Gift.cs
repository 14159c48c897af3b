/*
 * Base entity for ChanceGift and PromotionGift: a gift of some GiftType with an AssignedDate,
 * optionally bound to a customer and a sale. Each relation is kept as a foreign-key id beside its
 * navigation property. A null CustomerId or SaleId means no customer or sale is attached.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
    using VallaLio.Seed.NLayer.Domain;

    public class Gift: EntityAutoInc 
    {
        public Int32 GiftTypeId { get; set; }
        public virtual GiftType GiftType { get; set; }
        public DateTimeOffset AssignedDate { get; set; }
        public Nullable<Guid> CustomerId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.CustomerContext.Customer Customer { get; set; }
        public Nullable<Int32> SaleId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.SaleContext.Sale Sale { get; set; }
        public Nullable<DateTimeOffset> InvalidatedDate { get; set; }
    }
}
