/*
 * Static extension methods that map campaign-side and customer-gift entities to service DTOs. Each
 * returns null for a null source, and the mappers chain through navigation properties: a
 * CampaignPromotionalCode nests its PromotionalCode, which nests its Campaign. Two entity kinds,
 * CustomerPromotion and CustomerChance, feed the same CustomerGiftDto with a Spanish state label.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    using System;
    using VallaLio.Seed.NLayer.Domain;
    using VallaLio.Solution.SmartLoyalty.Service.CampaignContext;
    using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;

    static class CampaignAdapter
    {
        #region PromotionalCode Adapters
        public static CampaignDto AdaptToCampaignDto(this Campaign campaign)
        {
            if (campaign == null)
                return null;

            return new CampaignDto()
            {
                Id = campaign.Id,
                CreatedDate = campaign.CreatedDate,
                ActivatedDate = campaign.ActivatedDate,
                Description = campaign.Description,
                Name = campaign.Name,
                ValidSince = campaign.ValidSince,
                ValidTo = campaign.ValidTo
            };
        }

        public static PromotionalCodeDto AdaptToPromotionalCodeDto(this PromotionalCode promotionalCode)
        {

            if (promotionalCode == null)
                return null;

            return new PromotionalCodeDto()
            {
                Id = promotionalCode.Id,
                Campaign = promotionalCode.Campaign.AdaptToCampaignDto(),
                CampaignId = promotionalCode.CampaignId,
                Code = promotionalCode.Code
            };
        }

        /// <summary>
        /// Carries UidCode and UidSerie through unchanged and nests both the customer and the
        /// promotional code, which in turn pulls in its campaign.
        /// </summary>
        public static CampaignPromotionalCodeDto AdaptToCampaignPromotionalCodeDto(this CampaignPromotionalCode campaignPromotionalCode)
        {

            if (campaignPromotionalCode == null)
                return null;

            return new CampaignPromotionalCodeDto()
            {
                Id = campaignPromotionalCode.Id,
                ApplyDate = campaignPromotionalCode.ApplyDate,
                Customer = campaignPromotionalCode.Customer.AdaptToCustomerDto(),
                CustomerId = campaignPromotionalCode.CustomerId,
                PromotionalCode = campaignPromotionalCode.PromotionalCode.AdaptToPromotionalCodeDto(),
                PromotionalCodeId = campaignPromotionalCode.PromotionalCodeId,
                UidCode = campaignPromotionalCode.UidCode,
                UidSerie = campaignPromotionalCode.UidSerie
            };
        }
        #endregion

        #region CustomerGift Adapters
        /// <summary>
        /// Also returns null when ActivatedDate or ValidToDate is missing, since both are unwrapped
        /// with .Value below and would otherwise throw.
        /// </summary>
        public static VallaLio.Solution.SmartLoyalty.Service.CustomerContext.CustomerGiftDto AdaptToCustomerGiftDto(this VallaLio.Solution.SmartLoyalty.Domain.CustomerContext.CustomerPromotion customerPromotion)
        {
            return customerPromotion == null || !customerPromotion.ActivatedDate.HasValue || !customerPromotion.ValidToDate.HasValue
                ? null
                : new VallaLio.Solution.SmartLoyalty.Service.CustomerContext.CustomerGiftDto()
                {
                    Id = customerPromotion.Id,
                    ActivatedDate = customerPromotion.ActivatedDate.Value,
                    ValidToDate = (DateTimeOffset)customerPromotion.ValidToDate.Value,
                    GiftState = customerPromotion.DeactivatedDate != null ? "Compra Anulada" :
                                customerPromotion.SaleId != null ? "Consumido" :
                                customerPromotion.ValidToDate.Value < DateTime.Today ? "Vencido" : "Disponible",
                    PromotionName = customerPromotion.Promotion.Name
                };
        }

        /// <summary>
        /// Chances have no expiry, so ValidToDate is null and the state depends only on
        /// InvalidatedDate: a set value gives "Compra Anulada" and null gives "Adquirido". The name
        /// comes from the Article.
        /// </summary>
        public static VallaLio.Solution.SmartLoyalty.Service.CustomerContext.CustomerGiftDto AdaptToCustomerGiftDto(this VallaLio.Solution.SmartLoyalty.Domain.CustomerContext.CustomerChance customerChance)
        {
            if (customerChance == null)
                return null;

            return customerChance.InvalidatedDate != null
                ? new VallaLio.Solution.SmartLoyalty.Service.CustomerContext.CustomerGiftDto()
                {
                    Id = customerChance.Id,
                    ActivatedDate = customerChance.AssignedDate,
                    ValidToDate = null,
                    GiftState = "Compra Anulada",
                    PromotionName = customerChance.Article.Name
                }
                : new VallaLio.Solution.SmartLoyalty.Service.CustomerContext.CustomerGiftDto()
                {
                    Id = customerChance.Id,
                    ActivatedDate = customerChance.AssignedDate,
                    ValidToDate = null,
                    GiftState = "Adquirido",
                    PromotionName = customerChance.Article.Name
                };
        }
        #endregion
    }

}
