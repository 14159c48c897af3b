/*
 * Manages loyalty campaigns over one shared IDataContext. It draws random gifts for sales and
 * assigns them, which creates a customer promotion or a customer chance. It also totals a
 * customer's chances, swaps chances for an article through an exchange, and pages campaigns with
 * sort and filter rules. Promotional codes are first reserved by a UidCode/UidSerie pair with no
 * customer (NewCampaignPromotionalCode), then checked by the ValidatePromotionalCode overloads,
 * and finally bound to a customer with bonus points (NewBenefit). New* methods only stage entities
 * in the context, and the matching Add* methods call context.ApplyChanges so everything staged is
 * saved at once.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext;
using ExchangeOption = VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext.ExchangeOption;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
using VallaLio.Solution.SmartLoyalty.Service.CampaignContext;
using VallaLio.Solution.SmartLoyalty.Service.ExchangeContext;

#endregion Using Directives

namespace VallaLio.Solution.SmartLoyalty.Domain.CampaignContext
{
    /// <summary>
    /// Keeps no state except the data context. The helper services it creates (CustomerService,
    /// ExchangeOptionService, ExchangeService) get that same context, so their staged changes are
    /// saved by the same ApplyChanges call.
    /// </summary>
    internal class CampaignService
    {
        #region Attributes

        /// <summary>
        /// Windows time zone id passed to TimeZoneInfo.FindSystemTimeZoneById in AssignGift. If the
        /// host has no zone with this id, that lookup throws TimeZoneNotFoundException.
        /// </summary>
        private const string ArgentinaTimeZoneId = "Argentina Standard Time";

        /// <summary>
        /// Shared unit of work: every Add and Modify on the views below stays pending until
        /// ApplyChanges is called on this context.
        /// </summary>
        private readonly IDataContext context;

        #endregion Attributes

        #region Private Properties

        /// <summary>
        /// Each view property calls GetView on every access; this class caches no view.
        /// </summary>
        private IDataView<Campaign, int> ViewCampaign { get { return context.GetView<Campaign, int>(); } }

        private IDataView<PromotionalCode, int> ViewPromotionalCode { get { return context.GetView<PromotionalCode, int>(); } }

        private IDataView<Gift, int> ViewGifts { get { return context.GetView<Gift, int>(); } }

        /// <summary>
        /// GiftTypeView and ViewGiftTypes both resolve the same GiftType view.
        /// </summary>
        private IDataView<GiftType, int> GiftTypeView { get { return context.GetView<GiftType, int>(); } }

        private IDataView<ExchangeOption, int> ViewExchangeOption { get { return context.GetView<ExchangeOption, int>(); } }

        private IDataView<GiftType, int> ViewGiftTypes { get { return context.GetView<GiftType, int>(); } }

        private IDataView<Chance, int> ViewChance { get { return context.GetView<Chance, int>(); } }

        private IDataView<CustomerChance, int> ViewCustomerChance { get { return context.GetView<CustomerChance, int>(); } }

        private IDataView<Customer, Guid> ViewCustomer { get { return context.GetView<Customer, Guid>(); } }
       
        private IDataView<CustomerPromotion, int> ViewCustomerPromotion { get { return context.GetView<CustomerPromotion, int>(); } }
        
        private IDataView<CampaignPromotionalCode, int> ViewCampaignPromotionalCode { get { return context.GetView<CampaignPromotionalCode, int>(); } }
        #endregion Private Properties

        #region Constructor

        /// <summary>
        /// The context is stored as given; every later method reads and writes through it.
        /// </summary>
        public CampaignService(IDataContext context)
        {
            this.context = context;
        }
        #endregion

        #region Domain Methods

        /// <summary>
        /// Loads every gift type and makes one weighted draw over their Percent values. The gift it
        /// returns is only built in memory; AssignGift is what links it to a sale and saves it.
        /// </summary>
        public Gift GetAnyUnassignedGift(Sale sale)
        {
            List<GiftType> giftTypes = GiftTypeView.GetAll().ToList();
            return GetRandomGift(giftTypes);
        }

        public Gift GetGiftBySale(int saleId)
        {
            // The HasValue guard means gifts that have no sale can never match.
            return ViewGifts.GetFirst(g => g.SaleId.HasValue && g.SaleId.Value.Equals(saleId));
        }


        /// <summary>
        /// The 'as' cast yields null when the gift with this id is not a PromotionGift, so a wrong
        /// subtype gives null instead of an exception.
        /// </summary>
        public PromotionGift GetPromotionGiftById(int promotionGiftId)
        {
            return ViewGifts.GetFirst(g => g.Id.Equals(promotionGiftId)) as PromotionGift;
        }

        /// <summary>
        /// Same lookup as GetPromotionGiftById, but null is returned when the gift is not a
        /// ChanceGift.
        /// </summary>
        public ChanceGift GetChanceGiftById(int chanceGiftId)
        {
            return ViewGifts.GetFirst(g => g.Id.Equals(chanceGiftId)) as ChanceGift;
        }

        

        /// <summary>
        /// Draws only among promotion gift types. The chance gift type's Percent is spread evenly
        /// over them, so each promotion type's weight goes up by an equal share. Example: chance
        /// Percent 20 and four promotion types of 20 each gives a share of 5, so each weighs 25 and
        /// the cumulative bounds are 25, 50, 75, 100.
        /// </summary>
        public PromotionGift GetUnassignedPromotionGift()
        {
            List<PromotionGiftType> promotionGifts = GiftTypeView.GetAll().OfType<PromotionGiftType>().ToList();

            // Takes the first gift type that is a ChanceGiftType; if there is none, the code below
            // throws NotImplementedException before any draw.
            ChanceGiftType chanceGiftType = (ChanceGiftType)GiftTypeView.Query(cg => cg is ChanceGiftType).FirstOrDefault();

            if (chanceGiftType == null)
            {
                throw new NotImplementedException("No hay Gift, y no estaba previsto.");
            }

            // The share added to each promotion type in GetRandomGift: the chance type's Percent
            // divided by the number of promotion types.
            float remainingPercentage = (chanceGiftType.Percent / promotionGifts.Count());
            
            return GetRandomGift(promotionGifts, remainingPercentage);
        }

        public GiftType GetGiftType(int giftTypeId)
        {
            return ViewGiftTypes.GetFirst(p => p.Id == giftTypeId);
        }
        
        public Chance GetChanceById(int chanceId)
        {
            return ViewChance.Get(chanceId);
        }

        public Chance GetChanceByArticleId(int articleId)
        {
            return ViewChance.GetFirst(c => c.ArticleId == articleId);
        }

        /// <summary>
        /// Links the gift to the sale and its customer, creates the per-type record, then saves.
        /// Preconditions: sale.Customer must be loaded, because its Id is read for the new records,
        /// and for chance gifts gift.GiftType must be set, because its CampaignId is copied. Both
        /// GetRandomGift overloads set GiftType.
        /// </summary>
        public void AssignGift(Gift gift, Sale sale)
        {
            gift.Customer = sale.Customer;
            gift.CustomerId = sale.CustomerId;
            gift.Sale = sale;
            gift.SaleId = sale.Id;

            PromotionGift promotionGift = gift as PromotionGift;
            if (promotionGift != null)        
            {
                // The promotion's validity window is computed on the local calendar day of the
                // sale, not the UTC day.
                TimeZoneInfo argentinaTimeZone = TimeZoneInfo.FindSystemTimeZoneById(ArgentinaTimeZoneId);
                // Uses the zone's BaseUtcOffset, so no daylight-saving adjustment is applied.
                // Example: with a base offset of -3 hours, a sale at 01:00 UTC on day D gives
                // 22:00 on day D-1, so today is D-1.
                DateTime today = sale.SaleDate.Add(argentinaTimeZone.BaseUtcOffset).Date;


                // The promotion is valid from the local sale day through seven days later
                // (ValidToDate = today + 7) and is stamped as activated now in UTC.
                CustomerPromotion customerPromotion = new CustomerPromotion
                {
                    CustomerId = sale.Customer.Id,
                    PromotionId = promotionGift.PromotionId,
                    ValidSinceDate = today,
                    ValidToDate = today.AddDays(7),
                    ActivatedDate = DateTimeOffset.UtcNow
                };

                // Staged in the CustomerPromotion view and also linked back to the gift, so the
                // single ApplyChanges at the end saves both together.
                this.ViewCustomerPromotion.Add(customerPromotion);

                promotionGift.CustomerPromotion = customerPromotion;
            }

            ChanceGift chanceGift = gift as ChanceGift;
            if (chanceGift != null)
            {
                // The Chance is loaded again by id because the new CustomerChance needs its
                // ArticleId.
                Chance chance = this.ViewChance.Get(chanceGift.ChanceId);

                // Records the chance against the customer, the sale and the campaign of the gift's
                // type. AssignedDate is in UTC.
                CustomerChance customerChance = new CustomerChance
                {
                    CustomerId = sale.Customer.Id,
                    ArticleId = chance.ArticleId,
                    AssignedDate = DateTimeOffset.UtcNow,
                    Chance = chance,
                    ChanceId = chanceGift.ChanceId,
                    SaleId = sale.Id,
                    Sale = sale,
                    CampaignId = gift.GiftType.CampaignId
                };

                this.ViewCustomerChance.Add(customerChance);

                chanceGift.CustomerChance = customerChance;
            }

            // The gift itself is added last. ApplyChanges then saves the gift, the sale links and
            // any CustomerPromotion or CustomerChance in one call.
            ViewGifts.Add(gift);
            context.ApplyChanges();
        }

        /// <summary>
        /// Primary-key lookup on the campaign view.
        /// </summary>
        internal Campaign GetCampaign(int id)
        {
            return ViewCampaign.Get(id);
        }

        /// <summary>
        /// Adds up Chance.Amount over the customer's chances that have no InvalidatedDate. Example:
        /// amounts 2 and 3 with the 3 invalidated gives 2; no chances gives 0. The customer must
        /// exist, because its CustomerChances is read directly.
        /// </summary>
        internal int GetCustomerTotalChances(Guid customerId)
        {
            Customer customer = ViewCustomer.Get(customerId);

            return customer.CustomerChances.Where(c => !c.InvalidatedDate.HasValue).Sum(c => c.Chance.Amount);
        }

        /// <summary>
        /// Builds an exchange of one unit of an article for the given exchange option and saves it.
        /// The article is the first detail of the option's first group. The customer must have an
        /// ActiveCard, and First() throws InvalidOperationException if the option has no groups or
        /// the first group has no details.
        /// </summary>
        internal Exchange DoChancesExchange(Guid customerId, Guid branchOfficeId, int exchangeOptionId )
        {

            CustomerService customerService = new CustomerService(context);
            ExchangeOptionService exchangeOptionService = new ExchangeOptionService(context);

            Customer customer= customerService.GetCustomer(customerId);
            ExchangeOption exchangeOption = exchangeOptionService.GetExchangeOption(exchangeOptionId);

            // Generated here so the detail row and the exchange-option row can refer to each other
            // before either one is saved.
            var exchangeExchangeOptionId = Guid.NewGuid();

            // ExchangeDate is left null, and the dto's customer card is the customer's active
            // card.
            ExchangeDto exchange = new ExchangeDto()
            {
                BranchOfficeId = branchOfficeId,
                CustomerCardId = customer.ActiveCard.Id,
                CustomerId = customerId,
                ExchangeDate = null,
                ExchangeExchangeOptions = new List<ExchangeExchangeOptionDto>()
                {
                    new ExchangeExchangeOptionDto()
                    {
                        ExchangeOptionId = exchangeOptionId,
                        Id = exchangeExchangeOptionId
                    }
                }
                ,
                Detail = new List<ExchangeDetailDto>()
                {
                    new ExchangeDetailDto()
                    {
                        // Always one unit of the article, tied to the option row through the
                        // shared Guid.
                        Amount = 1,
                        ArticleId = exchangeOption.Groups.First().Details.First().ArticleId,
                        ExchangeExchangeOptionId = exchangeExchangeOptionId
                    }
                }
            };


        ExchangeService exchangeService = new ExchangeService(context);

        // ExchangeService builds and stages the entity; the ApplyChanges below saves it together
        // with anything else staged on this context.
        Exchange exchangeSaved= exchangeService.AddExchange(exchange);

        context.ApplyChanges();

        return exchangeSaved;

        }



        /// <summary>
        /// Turns each sort field name, matched case-insensitively, into a typed order expression,
        /// keeping the caller's order of keys. Names it does not know are ignored. Filtering comes
        /// from GetCampaignSpecification. A DataException raised inside the try is rethrown as a
        /// DistributedServiceException carrying the FailedConnectDatabase message and code.
        /// </summary>
        internal IEnumerable<Campaign> QueryCampaign(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo = null)
        {
            try
            {
                var orderBy = new List<IOrderByExpression<Campaign>>();
                foreach (var sort in sortInfo)
                {
                    if (sort.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                    {
                        orderBy.Add(new OrderByExpression<Campaign, System.String>(c => c.Name, sort.Direction));
                    }
                    if (sort.Field.Equals("Description", StringComparison.InvariantCultureIgnoreCase))
                    {
                        orderBy.Add(new OrderByExpression<Campaign, System.String>(c => c.Description, sort.Direction));
                    }
                    if (sort.Field.Equals("ActivatedDate", StringComparison.InvariantCultureIgnoreCase))
                    {
                        orderBy.Add(new OrderByExpression<Campaign, System.DateTimeOffset?>(c => c.ActivatedDate, sort.Direction));
                    }
                    if (sort.Field.Equals("CreatedDate", StringComparison.InvariantCultureIgnoreCase))
                    {
                        orderBy.Add(new OrderByExpression<Campaign, System.DateTimeOffset>(c => c.CreatedDate, sort.Direction));
                    }
                    if (sort.Field.Equals("ValidSince", StringComparison.InvariantCultureIgnoreCase))
                    {
                        orderBy.Add(new OrderByExpression<Campaign, System.DateTimeOffset?>(c => c.ValidSince, sort.Direction));
                    }
                    if (sort.Field.Equals("ValidTo", StringComparison.InvariantCultureIgnoreCase))
                    {
                        orderBy.Add(new OrderByExpression<Campaign, System.DateTimeOffset?>(c => c.ValidTo, sort.Direction));
                    }
                }

                // pageIndex and pageSize are passed through unchanged; orderBy may be empty when
                // no sort field was recognised.
                return ViewCampaign.Query(pageIndex, pageSize, orderBy.ToArray(), GetCampaignSpecification(filterInfo));
            }
            catch (DataException)
            {
                throw new DistributedServiceException(BusinessRulesCode.FailedConnectDatabase.Message, BusinessRulesCode.FailedConnectDatabase.Code, null);
            }
        }    
    
        
        /// <summary>
        /// Stages the reservation through NewCampaignPromotionalCode, then saves it.
        /// </summary>
        internal CampaignPromotionalCode AddCampaignPromotionalCode(CampaignPromotionalCodeDto campaignPromotionalCodeInfo)
        {
            CampaignPromotionalCode campaignPromotionalCode = NewCampaignPromotionalCode(campaignPromotionalCodeInfo);
            context.ApplyChanges();
            return campaignPromotionalCode;
        }
        
   

        /// <summary>
        /// Stages a new campaign through NewCampaign, then saves it.
        /// </summary>
        internal Campaign AddCampaign(CampaignDto campaignInfo)
        {
            Campaign campaign = NewCampaign(campaignInfo);
            context.ApplyChanges();
            return campaign;
        }

        /// <summary>
        /// Optional dates are converted to UTC when present and stay null when absent. CreatedDate
        /// is copied as given. The campaign is only staged; AddCampaign saves it.
        /// </summary>
        internal Campaign NewCampaign(CampaignDto campaignInfo)
        {
            var campaign  = new Campaign
            {
                Name = campaignInfo.Name,
                Description = campaignInfo.Description,
                ActivatedDate = campaignInfo.ActivatedDate == null ? (DateTimeOffset?)null : campaignInfo.ActivatedDate.Value.ToUniversalTime(),
                CreatedDate = campaignInfo.CreatedDate,
                ValidSince = campaignInfo.ValidSince == null ? (DateTimeOffset?)null : campaignInfo.ValidSince.Value.ToUniversalTime(),
                ValidTo = campaignInfo.ValidTo == null ? (DateTimeOffset?)null : campaignInfo.ValidTo.Value.ToUniversalTime()
            };


            ViewCampaign.Add(campaign);
            return campaign;
        }

   
     

        /// <summary>
        /// Succeeds only when all of these hold: the code exists and is unused in the campaign, the
        /// customer has no code in this campaign and none bound anywhere, and the customer has not
        /// applied this code. Each failure throws its own business exception. The nested overloads
        /// either return true or throw, so this overload also returns true or throws.
        /// </summary>
        internal bool ValidatePromotionalCode(int campaignId, string code, Guid customerId)
        {
            if (!ValidatePromotionalCode(campaignId, code)) return false;
            if (!ValidatePromotionalCode(campaignId, customerId)) return false;

            var campaignPromotionalCode = CustomerNotApplyPromotionalCode(code, customerId, campaignId);
            if (campaignPromotionalCode != null)
            {
                // Reached when a record already binds this customer to this code in this campaign.
                throw BusinessRulesCode.CustomerNotApplyPromotionalCode.NewBusinessException();
            }


            return true;
        }

        /// <summary>
        /// Check used when a code is reserved for a UidCode/UidSerie pair. The code must be valid
        /// and unused, and the pair must have no record in this campaign, bound or pending.
        /// Failures throw instead of returning false.
        /// </summary>
        internal bool ValidatePromotionalCode(int campaignId, string code, string uidCode, string uidSerie)
        {
            if (!ValidatePromotionalCode(campaignId, code)) return false;

            // GetCampaignPromotionalCode matches with or without a customer, so any earlier use of
            // the pair in this campaign is rejected.
            if (GetCampaignPromotionalCode(campaignId, uidCode, uidSerie) != null)
            {
                throw BusinessRulesCode.CustomerUsedPromotionalCode.NewBusinessException();
            }

            var campaignPromotionalCode = PendingCustomerExistsCampaignPromotionalCode(campaignId, uidCode, uidSerie);
            if (campaignPromotionalCode != null)
            {
                throw BusinessRulesCode.CustomerUsedPromotionalCode.NewBusinessException();
            }

            return true;
        }

        /// <summary>
        /// Throws PromotionalCodeInvalid when no code with this text exists in the campaign. Throws
        /// PromotionalCodeUsed when any CampaignPromotionalCode in the campaign already points at a
        /// code with this text, whether that record is pending or bound. The text match ignores
        /// case.
        /// </summary>
        internal bool ValidatePromotionalCode(int campaignId, string code)
        {
            var promotionalCodeValid = FindPromotionalCode(code, campaignId);
            if (promotionalCodeValid == null)
            {
                throw BusinessRulesCode.PromotionalCodeInvalid.NewBusinessException();
            }

            var promotionalCodeUsed = PromotionalCodeUsed(code, campaignId);
            if (promotionalCodeUsed != null)
            {
                throw BusinessRulesCode.PromotionalCodeUsed.NewBusinessException();
            }

            return true;
        }

        /// <summary>
        /// Any record at all that binds the customer in this campaign counts as exceeding, so at
        /// most one code per customer per campaign gets through. The second check rejects the
        /// customer if it is bound to a code in any campaign.
        /// </summary>
        internal bool ValidatePromotionalCode(int campaignId, Guid customerId)
        {
            var customerExceedsPromotionalCodes = CustomerExceedsPromotionalCodes(customerId, campaignId);
            if (customerExceedsPromotionalCodes != null && customerExceedsPromotionalCodes.Any())
            {
                throw BusinessRulesCode.CustomerExceedsPromotionalCodes.NewBusinessException();
            }

            var campaignPromotionalCode = CustomerNotApplyPromotionalCode(customerId);
            if (campaignPromotionalCode != null)
            {
                throw BusinessRulesCode.CustomerUsedPromotionalCode.NewBusinessException();
            }

            return true;
        }

        /// <summary>
        /// For a UidCode/UidSerie pair: a pending reservation in the campaign throws
        /// CustomerUsedPromotionalCode, and any record for the pair in the campaign throws
        /// CustomerExceedsPromotionalCodes.
        /// </summary>
        internal bool ValidatePromotionalCode(int campaignId, string uidCode, string uidSerie)
        {
            var campaignPromotionalCode = PendingCustomerExistsCampaignPromotionalCode(campaignId, uidCode, uidSerie);
            if (campaignPromotionalCode != null)
            {
                throw BusinessRulesCode.CustomerUsedPromotionalCode.NewBusinessException();
            }

            var customerExceedsPromotionalCodes = PendingCustomerExceedsPromotionalCodes(campaignId, uidCode, uidSerie);
            if (customerExceedsPromotionalCodes != null && customerExceedsPromotionalCodes.Any())
            {
                throw BusinessRulesCode.CustomerExceedsPromotionalCodes.NewBusinessException();
            }

            return true;
        }

      /// <summary>
      /// Stages the benefit through NewBenefit, then saves it; returns true unless an exception was
      /// thrown.
      /// </summary>
      internal bool AddBenefit(int campaignId, Guid customerId, string uidCode, string uidSerie, int benefitPoints, string benefitDescription)
        {

            bool savedBenefit = NewBenefit(campaignId, customerId, uidCode, uidSerie, benefitPoints, benefitDescription);
            context.ApplyChanges();
            return savedBenefit;

        }

      /// <summary>
      /// Needs a pending reservation (no customer) for the pair in this campaign, or it throws. It
      /// binds every pending reservation of the pair whose code belongs to this campaign to the
      /// customer, then awards benefitPoints under the BonusByCampaignPromotionalCode event type.
      /// Changes are staged only; AddBenefit saves them.
      /// </summary>
      internal bool NewBenefit(int campaignId, Guid customerId, string uidCode, string uidSerie, int benefitPoints, string benefitDescription)
        {
            var campaignPromotionalCode = PendingCustomerExistsCampaignPromotionalCode(campaignId, uidCode, uidSerie);
            if (campaignPromotionalCode == null)
            {
                throw BusinessRulesCode.CustomerUsedPromotionalCode.NewBusinessException();
            }

            var campaignsPromotionalCodes = GetCampaignPromotionalCodes(uidCode, uidSerie);
            // GetCampaignPromotionalCodes spans all campaigns, so this in-memory filter keeps
            // other campaigns' reservations of the same pair untouched.
            foreach (var campaignPromotionalCodeLocal in campaignsPromotionalCodes.Where(c => c.PromotionalCode.CampaignId == campaignId))
            {
                campaignPromotionalCodeLocal.CustomerId = customerId;

                ViewCampaignPromotionalCode.Modify(campaignPromotionalCodeLocal);
            }

            var customerService = new CustomerService(context);
            // The points entry is staged on the same context, so it is saved together with the
            // bindings above.
            customerService.NewCustomerPoints(customerId, CodeConst.EventType.BonusByCampaignPromotionalCode.Code, benefitDescription, benefitPoints);
            return true;
      }

      /// <summary>
      /// Returns the code text of the first pending reservation for the pair (ordered by code text,
      /// descending), or string.Empty when none is pending.
      /// </summary>
      internal string GetPromotionalCode(string uidCode, string uidSerie)
        {
            var result = GetCampaignPromotionalCodes(uidCode, uidSerie).FirstOrDefault();
            if (result != null)
            {
                return result.PromotionalCode.Code;
            }

            return string.Empty;
        }

      /// <summary>
      /// Finds a code across all campaigns, ignoring case. It asks for a one-row page ordered by
      /// CampaignId descending, so when the same text exists in campaigns 3 and 7, the code of
      /// campaign 7 is returned.
      /// </summary>
      internal PromotionalCode GetPromotionalCode(string code)
      {
          var orderBy = new List<IOrderByExpression<PromotionalCode>>
                          {
                            new OrderByExpression<PromotionalCode,System.Int32>(pc=>pc.CampaignId, OrderDirection.Descending) 
                          };
          return ViewPromotionalCode.Query(1, 1, orderBy.ToArray(), promotionalCode => promotionalCode.Code.Equals(code, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
      }

        /// <summary>
        /// Returns the PromotionalCode of a pending reservation for the pair whose text equals code
        /// (ignoring case), or null. Each reservation's code is loaded by id, one lookup per
        /// reservation, until one matches.
        /// </summary>
        internal PromotionalCode ValidateReservePromotionalCode(string code, string uidCode, string uidSerie)
        {
            var campaignsPromotionalCodes = GetCampaignPromotionalCodes(uidCode, uidSerie);

            foreach (var campaignPromotionalCode in campaignsPromotionalCodes.ToArray())
            {
                var promotionalCode = ViewPromotionalCode.Get(campaignPromotionalCode.PromotionalCodeId);
                if (promotionalCode.Code.Equals(code, StringComparison.InvariantCultureIgnoreCase))
                {
                    return promotionalCode;
                }
            }

            return null;
        }      

        /// <summary>
        /// Only reservations with no customer match, so a code already bound to a customer is not
        /// returned.
        /// </summary>
        internal CampaignPromotionalCode GetCampaignPromotionalCodeByPromotionalCodeId(int promotionalCodeId)
        {
            return ViewCampaignPromotionalCode.Query(cpc => cpc.PromotionalCodeId.Equals(promotionalCodeId) && cpc.CustomerId == null).FirstOrDefault();
        }

        /// <summary>
        /// Matches the pair in the campaign whether or not a customer is bound; see
        /// GetsCampaignPromotionalCode.
        /// </summary>
        internal CampaignPromotionalCode GetCampaignPromotionalCode(int campaignId, string uidCode, string uidSerie)
        {
            return GetsCampaignPromotionalCode(campaignId, uidCode, uidSerie);
        }

        /// <summary>
        /// Same one-row lookup as GetPromotionalCode(string), limited to one campaign.
        /// </summary>
        internal PromotionalCode GetPromotionalCode(int campaignId, string code)
        {
            var orderBy = new List<IOrderByExpression<PromotionalCode>>
                          {
                            new OrderByExpression<PromotionalCode,System.Int32>(pc=>pc.CampaignId, OrderDirection.Descending) 
                          };
            return ViewPromotionalCode.Query(1, 1, orderBy.ToArray(), promotionalCode => promotionalCode.Code.Equals(code, StringComparison.InvariantCultureIgnoreCase) && promotionalCode.CampaignId == campaignId).FirstOrDefault();
        }

        internal IQueryable<ExchangeOption> GetChanceExchangeList()
        {
            // Selects exchange options by the text "Chances" in their Name and orders them by Id.
            // It stays an IQueryable, so the caller can add more query steps before it runs.
            return ViewExchangeOption.Query(e => e.Name.Contains("Chances")).OrderBy(c => c.Id);
        }
        #endregion Domain Methods


        #region External Methods

        /// <summary>
        /// Reserves a code for the caller's UidCode/UidSerie pair in the current campaign. That
        /// campaign is the first by name among those active today in UTC. Throws CampaignNotActive
        /// when none is active, and the validation step throws if the code is invalid or already
        /// used. The reservation is staged with no customer, so NewBenefit can bind it later.
        /// </summary>
        internal CampaignPromotionalCode NewCampaignPromotionalCode(CampaignPromotionalCodeDto campaignPromotionalCodeInfo)
        {
            var orderBy = new Collection<SortInfo>()
            {
                new SortInfo()
                {
                    Field = "Name",
                    Direction = OrderDirection.Ascending
                }
            };

            // The ValidTo filter, read against a serialized UTC zone, selects campaigns that are
            // activated and have ValidSince <= today <= ValidTo. With campaigns "Alpha" and "Beta"
            // both active, "Alpha" is chosen.
            var campaign = QueryCampaign(1, 1, orderBy, new FilterInfo
            {
                Spec = "ValidTo",
                Value =  TimeZoneInfo.Utc.ToSerializedString()
            }).FirstOrDefault();

            if (campaign == null)
            {
                throw BusinessRulesCode.CampaignNotActive.NewBusinessException();
            }

            ValidatePromotionalCode(campaign.Id, campaignPromotionalCodeInfo.PromotionalCode.Code);

            // Loaded again after validation, because the new reservation needs the entity and
            // ValidatePromotionalCode returns only a bool.
            PromotionalCode promotionalCode = ViewPromotionalCode.Query(p => p.Code.Equals(campaignPromotionalCodeInfo.PromotionalCode.Code, StringComparison.InvariantCultureIgnoreCase) && p.CampaignId == campaign.Id).FirstOrDefault();

            if (promotionalCode == null)
            {
                throw BusinessRulesCode.PromotionalCodeInvalid.NewBusinessException();
            }

            // CustomerId stays null while the code is pending. ApplyDate is the time of
            // reservation in UTC.
            var campaignPromotionalCodeLocal = new CampaignPromotionalCode
                                                   {                                                                                                  
                                                       ApplyDate = DateTimeOffset.UtcNow,
                                                       CustomerId = null,
                                                       PromotionalCode = promotionalCode,
                                                       UidCode = campaignPromotionalCodeInfo.UidCode,
                                                       UidSerie = campaignPromotionalCodeInfo.UidSerie
                                                   };

            ViewCampaignPromotionalCode.Add(campaignPromotionalCodeLocal);

            return campaignPromotionalCodeLocal;

        }

        /// <summary>
        /// Starts from a specification that matches everything and ANDs in the rule named by
        /// filterInfo.Spec, ignoring case. A null filter or an unknown name returns every campaign.
        /// For the four date rules, Value must be a string produced by
        /// TimeZoneInfo.ToSerializedString; it sets the zone used to find today's date.
        /// </summary>
        private static Specification<Campaign> GetCampaignSpecification(FilterInfo filterInfo = null)
        {
            Specification<Campaign> filter = new TrueSpecification<Campaign>();

            if (filterInfo != null)
            {
                if (filterInfo.Spec.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                {
                    filter &= SpecCampaignByName(filterInfo.Value);
                }
                if (filterInfo.Spec.Equals("Description", StringComparison.InvariantCultureIgnoreCase))
                {
                    filter &= SpecCampaignByDescription(filterInfo.Value);
                }
                if (filterInfo.Spec.Equals("ActivatedDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    TimeZoneInfo timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    filter &= SpecCampaignByActivatedDate(timeZone);
                }
                if (filterInfo.Spec.Equals("CreatedDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    TimeZoneInfo timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    filter &= SpecCampaignByCreatedDate(timeZone);
                }
                if (filterInfo.Spec.Equals("ValidSince", StringComparison.InvariantCultureIgnoreCase))
                {
                    TimeZoneInfo timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    filter &= SpecCampaignByValidSince(timeZone);
                }
                if (filterInfo.Spec.Equals("ValidTo", StringComparison.InvariantCultureIgnoreCase))
                {
                    TimeZoneInfo timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    filter &= SpecCampaignByValidTo(timeZone);
                }
            }

            return filter;
        }

        /// <summary>
        /// nowDate is today's date in the given zone: UTC now plus the zone's current offset, cut
        /// to midnight. A campaign matches when it is activated and nowDate lies within
        /// ValidSince..ValidTo inclusive. For example, ValidTo at midnight of today still matches.
        /// </summary>
        private static Specification<Campaign> SpecCampaignByValidTo(TimeZoneInfo timeZone)
        {
            DateTime nowDate = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow)).Date;
            return new DirectSpecification<Campaign>(c => c.ActivatedDate.HasValue && c.ValidSince.HasValue && c.ValidSince <= nowDate && c.ValidTo.HasValue && nowDate <= c.ValidTo);
        }

        /// <summary>
        /// Campaigns that start today or later in the given zone; those with no ValidSince are
        /// excluded.
        /// </summary>
        private static Specification<Campaign> SpecCampaignByValidSince(TimeZoneInfo timeZone)
        {
            DateTime nowDate = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow)).Date;
            return new DirectSpecification<Campaign>(c => c.ValidSince.HasValue && c.ValidSince >= nowDate);
        }

        /// <summary>
        /// Campaigns activated today or later in the given zone; those never activated are
        /// excluded.
        /// </summary>
        private static Specification<Campaign> SpecCampaignByActivatedDate(TimeZoneInfo timeZone)
        {
            DateTime nowDate = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow)).Date;
            return new DirectSpecification<Campaign>(c => c.ActivatedDate.HasValue && c.ActivatedDate >= nowDate);
        }

        /// <summary>
        /// Campaigns created today or later in the given zone.
        /// </summary>
        private static Specification<Campaign> SpecCampaignByCreatedDate(TimeZoneInfo timeZone)
        {
            DateTime nowDate = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow)).Date;
            return new DirectSpecification<Campaign>(c => c.CreatedDate >= nowDate);
        }

        /// <summary>
        /// Case-insensitive substring match: both sides are lowered before Contains.
        /// </summary>
        private static Specification<Campaign> SpecCampaignByName(string value)
        {
            return new DirectSpecification<Campaign>(c => c.Name.ToLower().Contains(value.ToLower()));
        }

        /// <summary>
        /// Case-insensitive substring match on Description, done the same way as the name filter.
        /// </summary>
        private static Specification<Campaign> SpecCampaignByDescription(string value)
        {
            return new DirectSpecification<Campaign>(c => c.Description.ToLower().Contains(value.ToLower()));
        }
      

        #endregion External Methods


        #region Private Refactoring Methods

        /// <summary>
        /// Rolls a number in [0, 100). Each type adds its Percent plus the shared
        /// remainingPercentage to a running total, and the first type whose total passes the roll
        /// wins. Example: Percents 30 and 50 with a share of 10 give totals 40 and 100, so a roll
        /// of 45 picks the second. If the totals stay below the roll, null is returned.
        /// </summary>
        private static PromotionGift GetRandomGift(List<PromotionGiftType> elements, float remainingPercentage )
        {
            Random random = new Random();
            double randomNumber = random.NextDouble() * 100;

            double totalPercent = 0;
            for (int idx = 0; idx < elements.Count; idx++)
            {
                var item = elements[idx];
                totalPercent += item.Percent + remainingPercentage;

                if (randomNumber < totalPercent)
                {
                    // AssignedDate here is DateTimeOffset.Now, the server's local offset; the
                    // other overload stamps UtcNow.
                    return new PromotionGift()
                    {
                        GiftType = item,
                        GiftTypeId = item.Id,
                        Promotion = item.Promotion,
                        PromotionId = item.PromotionId,
                        AssignedDate = DateTimeOffset.Now
                    };
                }
            }

            return null;
        }
        
        /// <summary>
        /// Weighted draw over all gift types using a running total of Percent against a roll in [0,
        /// 100). The last item is taken once reached even if the roll is above the total. Example:
        /// Percents 70 and 20 with a roll of 95 still give the second item. An empty list returns
        /// null.
        /// </summary>
        private static Gift GetRandomGift(IList<GiftType> elements)
        {
            Random random = new Random();
            double randomNumber = random.NextDouble() * 100;
            double totalPercent = 0;
            for (int idx = 0; idx < elements.Count; idx++)
            {
                var item = elements[idx];
                totalPercent += item.Percent;

                // When the selected type is neither a PromotionGiftType nor a ChanceGiftType,
                // nothing is returned and the loop moves on to the next item.
                if ((randomNumber < totalPercent) || (idx == elements.Count - 1))
                {
                    PromotionGiftType promotionGiftType = item as PromotionGiftType;
                    if (promotionGiftType != null)
                    {
                        return new PromotionGift()
                        {
                            GiftType = promotionGiftType,
                            GiftTypeId = promotionGiftType.Id,
                            Promotion = promotionGiftType.Promotion,
                            PromotionId = promotionGiftType.PromotionId,
                            AssignedDate = DateTimeOffset.UtcNow
                        };
                    }
                    else
                    {
                        ChanceGiftType chanceGiftType = item as ChanceGiftType;
                        if (chanceGiftType != null)
                        {
                            // The chance gift copies the type's Chance and ChanceId; AssignGift
                            // later uses ChanceId to build the CustomerChance.
                            return new ChanceGift()
                            {
                                AssignedDate = DateTimeOffset.UtcNow,
                                GiftType = chanceGiftType,
                                Chance = chanceGiftType.Chance,
                                ChanceId = chanceGiftType.ChanceId,
                                GiftTypeId = chanceGiftType.Id
                            };
                        }
                    }
                }
            }

            return null;
        }

        #endregion Private Refactoring Methods


        
        /// <summary>
        /// One-row lookup of a code by text (ignoring case) within one campaign; null when there is
        /// none.
        /// </summary>
        private PromotionalCode FindPromotionalCode(string promotionalCode, int campaignId)
        {
            var orderBy = new List<IOrderByExpression<PromotionalCode>>
                          {
                            new OrderByExpression<PromotionalCode,System.String>(pc=>pc.Code, OrderDirection.Descending) 
                          };
            var promotionalCodeslocal = ViewPromotionalCode.Query(1, 1, orderBy.ToArray(), promoCode => promoCode.Code.Equals(promotionalCode, StringComparison.InvariantCultureIgnoreCase) && promoCode.CampaignId == campaignId).ToList();
            return promotionalCodeslocal.FirstOrDefault();
        }

        /// <summary>
        /// Any CampaignPromotionalCode in the campaign whose code text matches counts as used,
        /// whether or not a customer has been bound to it.
        /// </summary>
        private CampaignPromotionalCode PromotionalCodeUsed(string promotionalCode, int campaignId)
        {
            var orderBy = new List<IOrderByExpression<CampaignPromotionalCode>>
                          {
                            new OrderByExpression<CampaignPromotionalCode,System.String>(cpc=>cpc.PromotionalCode.Code, OrderDirection.Descending) 
                          };
            var proCodes = ViewCampaignPromotionalCode.Query(1, 1, orderBy.ToArray(), campaignpromoCode => campaignpromoCode.PromotionalCode.Code.Equals(promotionalCode, StringComparison.InvariantCultureIgnoreCase)
                                                                                                             && campaignpromoCode.PromotionalCode.CampaignId == campaignId).ToList();
            return proCodes.FirstOrDefault();
        }

        /// <summary>
        /// Record that binds this customer to this code text in this campaign, or null.
        /// </summary>
        private CampaignPromotionalCode CustomerNotApplyPromotionalCode(string code, Guid customerId, int campaignId)
        {
            var orderBy = new List<IOrderByExpression<CampaignPromotionalCode>>
                          {
                            new OrderByExpression<CampaignPromotionalCode,System.String>(cpc=>cpc.PromotionalCode.Code, OrderDirection.Descending) 
                          };

            var campaignPromotionalCodes = ViewCampaignPromotionalCode.Query(1, 1, orderBy.ToArray(), campaignpromoCode => campaignpromoCode.CustomerId == customerId && campaignpromoCode.PromotionalCode.Code.Equals(code, StringComparison.InvariantCultureIgnoreCase)
                                                                                                             && campaignpromoCode.PromotionalCode.CampaignId == campaignId).ToList();

            return campaignPromotionalCodes.FirstOrDefault();
        }

        /// <summary>
        /// First record bound to the customer in any campaign, or null.
        /// </summary>
        private CampaignPromotionalCode CustomerNotApplyPromotionalCode(Guid customerId)
        {
            var orderBy = new List<IOrderByExpression<CampaignPromotionalCode>>
                          {
                            new OrderByExpression<CampaignPromotionalCode,System.String>(cpc=>cpc.PromotionalCode.Code, OrderDirection.Descending) 
                          };

            var campaignPromotionalCodes = ViewCampaignPromotionalCode.Query(1, 1, orderBy.ToArray(), campaignpromoCode => campaignpromoCode.CustomerId == customerId).ToList();

            return campaignPromotionalCodes.FirstOrDefault();
        }

        /// <summary>
        /// Every record bound to the customer in the campaign. A page size of Int32.MaxValue
        /// returns them all in one page.
        /// </summary>
        private IEnumerable<CampaignPromotionalCode> CustomerExceedsPromotionalCodes(Guid customerId, int campaignId)
        {
            var orderBy = new List<IOrderByExpression<CampaignPromotionalCode>>
                          {
                            new OrderByExpression<CampaignPromotionalCode,System.Int32>(cpc=>cpc.PromotionalCodeId, OrderDirection.Descending) 
                          };

            var campaignPromotionalCodes = ViewCampaignPromotionalCode.Query(1, Int32.MaxValue, orderBy.ToArray(), campaignpromoCode => campaignpromoCode.CustomerId == customerId && campaignpromoCode.PromotionalCode.CampaignId == campaignId).ToList();

            return campaignPromotionalCodes.ToList();
        }

        /// <summary>
        /// Every record for the pair in the campaign, whether or not a customer is bound to it.
        /// </summary>
        private IEnumerable<CampaignPromotionalCode> PendingCustomerExceedsPromotionalCodes(int campaignId, string uidCode, string uidSerie)
        {
            var orderBy = new List<IOrderByExpression<CampaignPromotionalCode>>
                          {
                            new OrderByExpression<CampaignPromotionalCode,System.String>(cpc=>cpc.PromotionalCode.Code, OrderDirection.Descending) 
                          };

            return ViewCampaignPromotionalCode.Query(1, Int32.MaxValue, orderBy.ToArray(), campaignpromoCode => campaignpromoCode.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) && campaignpromoCode.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase) && campaignpromoCode.PromotionalCode.CampaignId == campaignId).ToList();
        }

      

        /// <summary>
        /// Pending (customer-less) records for the pair across all campaigns; callers filter by
        /// campaign if they need to.
        /// </summary>
        private IEnumerable<CampaignPromotionalCode> GetCampaignPromotionalCodes(String uidCode, String uidSerie)
        {
            var orderBy = new List<IOrderByExpression<CampaignPromotionalCode>>
                          {
                            new OrderByExpression<CampaignPromotionalCode,System.String>(cpc=>cpc.PromotionalCode.Code, OrderDirection.Descending) 
                          };

            var campaignPromotionalCodes = ViewCampaignPromotionalCode.Query(1, Int32.MaxValue, orderBy.ToArray(), campaignpromoCode => campaignpromoCode.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) && campaignpromoCode.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase) && campaignpromoCode.CustomerId == null).ToList();

            return campaignPromotionalCodes.ToList();
        }





        /// <summary>
        /// First pending record for the pair in the campaign; NewBenefit requires one to exist.
        /// </summary>
        private CampaignPromotionalCode PendingCustomerExistsCampaignPromotionalCode(int campaignId, string uidCode, string uidSerie)
        {
            var orderBy = new List<IOrderByExpression<CampaignPromotionalCode>>
                          {
                            new OrderByExpression<CampaignPromotionalCode,System.String>(cpc=>cpc.PromotionalCode.Code, OrderDirection.Descending) 
                          };

            var campaignPromotionalCodes = ViewCampaignPromotionalCode.Query(1, 1, orderBy.ToArray(), campaignpromoCode => campaignpromoCode.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) && campaignpromoCode.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase) && campaignpromoCode.PromotionalCode.CampaignId == campaignId && campaignpromoCode.CustomerId == null).ToList();

            return campaignPromotionalCodes.FirstOrDefault();
        }

        /// <summary>
        /// First record for the pair in the campaign, whether or not a customer is bound; null when
        /// the pair was never used there.
        /// </summary>
        private CampaignPromotionalCode GetsCampaignPromotionalCode(int campaignId, string uidCode, string uidSerie)
        {
            var orderBy = new List<IOrderByExpression<CampaignPromotionalCode>>
                          {
                            new OrderByExpression<CampaignPromotionalCode,System.String>(cpc=>cpc.PromotionalCode.Code, OrderDirection.Descending) 
                          };

            var campaignPromotionalCodes = ViewCampaignPromotionalCode.Query(1, 1, orderBy.ToArray(), campaignpromoCode => campaignpromoCode.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) && campaignpromoCode.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase) && campaignpromoCode.PromotionalCode.CampaignId == campaignId).ToList();

            return campaignPromotionalCodes.FirstOrDefault();
        }
    }
}
