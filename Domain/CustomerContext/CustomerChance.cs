/*
 * Entity assigning a Chance to a Customer, with an Article and an AssignedDate. It can later be
 * tied to a Sale and an Exchange, and both links are optional. CampaignId is a plain id with no
 * navigation property.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
    using System;
    using VallaLio.Seed.NLayer.Domain;

   public class CustomerChance: EntityAutoInc 
    {
         public Guid CustomerId { get; set; }
        public virtual Customer Customer { get; set; }
        public Int32 ChanceId { get; set; }
         public virtual VallaLio.Solution.SmartLoyalty.Domain.CampaignContext.Chance Chance { get; set; }
    
        public Int32 ArticleId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.ProductContext.Article Article { get; set; }
        public DateTimeOffset AssignedDate { get; set; }
        public Nullable<Int32> SaleId { get; set; }
        public virtual VallaLio.Solution.SmartLoyalty.Domain.SaleContext.Sale Sale { get; set; }
        public Nullable<Int32> ExchangeId { get; set; }
        public virtual Domain.ExchangeContext.Exchange Exchange { get; set; }
        /// <summary>
        /// AdaptToCustomerGiftDto turns a non-null value into the "Compra Anulada" state and a null
        /// one into "Adquirido".
        /// </summary>
        public DateTimeOffset? InvalidatedDate { get; set; }
        public Int32 CampaignId { get; set; }
    }
}
