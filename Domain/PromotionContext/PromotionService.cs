/*
 * Manages loyalty promotions through an IDataContext: it creates, edits, activates and deactivates
 * them, keeps their article groups and their "applies to" rules in step with incoming DTOs, and
 * answers queries over them. Most changes come in pairs: a worker method checks the business rules
 * and stages changes through per-entity data views, and a wrapper calls it and then
 * `ApplyChanges(false)` to persist. Queries turn sort field names into order expressions and
 * filter names into combinable specifications, many of which work out the current local date and
 * minute from a serialized time zone. Branch-specific listings load every matching promotion and
 * filter it in memory by its apply rules in a fixed order of precedence. Customer availability
 * merges special promotions with redemption rows returned by a stored query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CalendarContext;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Solution.SmartLoyalty.Domain.RegionContext;
using VallaLio.Solution.SmartLoyalty.Service.PromotionContext;
using VallaLio.Seed.CodeTable;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    /// <summary>
    /// The only state is the data context. Helper services such as CustomerService,
    /// FranchiseService, RegionService and CalendarService are built over this same context when
    /// they are needed, so their reads see the same data.
    /// </summary>
    internal class PromotionService
    {
        /// <summary>
        /// Every view, helper service and raw query goes through this context. Staged adds,
        /// modifications and removals stay pending in it until one of the saving wrappers calls
        /// ApplyChanges.
        /// </summary>
        private readonly IDataContext context;

        /// <summary>
        /// Creates an instance of PromotionService using the given data context.
        /// </summary>
        public PromotionService(IDataContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// These view properties call context.GetView on each access rather than caching the
        /// result. Every read and write below therefore goes through whatever view the context
        /// hands out at that moment.
        /// </summary>
        private IDataView<Promotion, int> ViewPromotions { get { return context.GetView<Promotion, int>(); } }

        private IDataView<PromotionGroup, int> ViewPromotionGroups { get { return context.GetView<PromotionGroup, int>(); } }

        private IDataView<PromotionDetail, int> ViewPromotionDetails { get { return context.GetView<PromotionDetail, int>(); } }

        private IDataView<PromotionApply, int> ViewPromotionApplys { get { return context.GetView<PromotionApply, int>(); } }

        /// <summary>
        /// Create and add the new promotion.
        /// </summary>
        public Promotion AddPromotion(PromotionDto promotionInfo)
        {
            // NewPromotion only validates, builds and stages the entity. ApplyChanges is what
            // persists it, so callers that need several changes saved together call NewPromotion
            // directly and save once at the end.
            Promotion newPromotion = NewPromotion(promotionInfo);
            this.context.ApplyChanges(false);
            return newPromotion;
        }

        /// <summary>
        /// Create the new promotion.
        /// </summary>
        public Promotion NewPromotion(PromotionDto promotionInfo)
        {
            // The start date may not lie before today's UTC date. For example, a since date of
            // yesterday is rejected, while today or any later day is accepted.
            if (promotionInfo.ValidSinceDate < DateTimeOffset.UtcNow.Date)
            {
                throw BusinessRulesCode.PromotionSinceDateMinorToday.NewBusinessException();
            }

            // The end day must fall strictly after the start day, compared by date only. With a
            // start of the 10th, an end of the 10th is rejected and an end of the 11th is
            // accepted.
            if (promotionInfo.ValidToDate.Date <= promotionInfo.ValidSinceDate.Date)
            {
                throw BusinessRulesCode.PromotionToDateMinorSinceDate.NewBusinessException();
            }

            // Normalizes the DTO before its values are copied, so the stored Name and Description
            // are trimmed and start with a capital letter. Both must be non-null, because
            // TrimPromotion calls Trim on them.
            TrimPromotion(promotionInfo);

            // Both validity dates are stored without their time of day; the time-of-day window is
            // carried separately by ValidSinceMinute and ValidToMinute. CreatedDate is the
            // server's UTC time, not a value taken from the DTO.
            var newPromotion = new Promotion()
            {
                Description = promotionInfo.Description,
                Friday = promotionInfo.Friday,
                Holiday = promotionInfo.Holiday,
                MandatoryForAll = promotionInfo.MandatoryForAll,
                Monday = promotionInfo.Monday,
                OnlyLoyal = promotionInfo.OnlyLoyal,
                Name = promotionInfo.Name,
                Points = promotionInfo.Points,
                Price = promotionInfo.Price,
                Quantity = promotionInfo.Quantity,
                Saturday = promotionInfo.Saturday,
                Sunday = promotionInfo.Sunday,
                Thursday = promotionInfo.Thursday,
                Tuesday = promotionInfo.Tuesday,
                ValidSinceDate = promotionInfo.ValidSinceDate.Date,
                ValidSinceMinute = promotionInfo.ValidSinceMinute,
                ValidToDate = promotionInfo.ValidToDate.Date,
                ValidToMinute = promotionInfo.ValidToMinute,
                Wednesday = promotionInfo.Wednesday,
                CreatedDate = DateTimeOffset.UtcNow,
                EnabledForCustomer = promotionInfo.EnabledForCustomer,
                ReferredCode = promotionInfo.ReferredCode,
                Tags = promotionInfo.Tags,
                GiftWeightGrams = promotionInfo.GiftWeightGrams,
                CustomerSpecial = promotionInfo.CustomerSpecial,
            };

            // build groups
            var groups = new List<PromotionGroup>();
            // Each DTO group becomes a brand new group entity. Only Amount, UnitPrice and each
            // detail's ArticleId are copied, and any Ids present on the DTOs are ignored.
            foreach (var group in promotionInfo.Groups)
            {
                var newGroup = new PromotionGroup()
                {
                    Amount = group.Amount
                };
                var details = group.Details.Select(promotionDetailDto => new PromotionDetail
                {
                    ArticleId = promotionDetailDto.ArticleId
                }).ToList();
                newGroup.UnitPrice = group.UnitPrice;
                newGroup.Details = details;
                groups.Add(newGroup);
            }

            newPromotion.Groups = groups;
            // The identity is generated after the groups are attached and before the entity is
            // added to the view. The apply rules are linked to the promotion through its AppliesTo
            // collection, not by setting PromotionId on each one.
            newPromotion.GenerateNewIdentity();

            //build apply to
            var applyTo = new List<PromotionApply>();
            foreach (var promotionApplyDto in promotionInfo.PromotionApplyDtos)
            {
                // Clears the caller's DTO value in place, so every rule created here starts active
                // whatever the client sent.
                promotionApplyDto.DeactivatedDate = null;
                // Dispatches on the type code to one of four PromotionApply subclasses. A DTO
                // whose Type matches none of the four codes is skipped without an error.
                if (promotionApplyDto.Type.Equals(CodeConst.PromotionApplyTypeTable.BranchOffice.Code))
                {
                    applyTo.Add(PromotionApplyAdapter.AdaptTo<PromotionApplyBranchOffice>(promotionApplyDto));
                }
                else if (promotionApplyDto.Type.Equals(CodeConst.PromotionApplyTypeTable.FranchiseGroup.Code))
                {
                    applyTo.Add(PromotionApplyAdapter.AdaptTo<PromotionApplyFranchiseGroup>(promotionApplyDto));
                }
                else if (promotionApplyDto.Type.Equals(CodeConst.PromotionApplyTypeTable.Location.Code))
                {
                    applyTo.Add(PromotionApplyAdapter.AdaptTo<PromotionApplyLocation>(promotionApplyDto));
                }
                else if (promotionApplyDto.Type.Equals(CodeConst.PromotionApplyTypeTable.Region.Code))
                {
                    applyTo.Add(PromotionApplyAdapter.AdaptTo<PromotionApplyRegion>(promotionApplyDto));
                }
            }

            newPromotion.AppliesTo = applyTo;

            // The promotion is only staged here; it reaches storage when the context's changes are
            // applied.
            this.ViewPromotions.Add(newPromotion);

            return newPromotion;
        }

        /// <summary>
        /// Modify the given promotion.
        /// </summary>
        public Promotion ModifyPromotion(PromotionDto promotionInfo)
        {
            // Same pattern as AddPromotion: UpdatePromotion stages the changes to the promotion,
            // its groups and its rules, and this call saves them.
            Promotion promotion = UpdatePromotion(promotionInfo);
            this.context.ApplyChanges(false);
            return promotion;
        }

        /// <summary>
        /// Lighter edit path. It skips every date validity check and leaves groups and details
        /// untouched, copying only the adapted scalar fields and rebuilding the apply rules before
        /// saving.
        /// </summary>
        public Promotion ModifyPromotionApplies(PromotionDto promotionInfo)
        {
            Promotion promotion = GetPromotion(promotionInfo.Id);
            if (promotion == null)
            {
                throw BusinessRulesCode.PromotionNotExists.NewBusinessException();
            }

            TrimPromotion(promotionInfo);

            PromotionAdapter.AdaptToPromotion(promotionInfo, promotion);

            //applies to
            this.UpdateApplies(promotion, promotionInfo);

            this.context.ApplyChanges(false);
            return promotion;
        }

        /// <summary>
        /// Update the given promotion.
        /// </summary>
        public Promotion UpdatePromotion(PromotionDto promotionInfo)
        {
            Promotion promotion = GetPromotion(promotionInfo.Id);
            if (promotion == null)
            {
                throw BusinessRulesCode.PromotionNotExists.NewBusinessException();
            }

            //validity
            if (promotion.ValidSinceDate.Date != promotionInfo.ValidSinceDate.Date)
            {
                // These checks run only when the start day is being changed. The new start may not
                // be before today's UTC date, and a promotion that has ever been activated may not
                // move its start day at all.
                if (promotionInfo.ValidSinceDate < DateTime.UtcNow.Date)
                {
                    throw BusinessRulesCode.PromotionSinceDateMinorToday.NewBusinessException();
                }

                if (promotion.ActivatedDate.HasValue)
                {
                    throw BusinessRulesCode.PromotionSinceDateCanNotBeModified.NewBusinessException();
                }
            }

            // Blocks extending a promotion whose stored end day has already passed. For example, a
            // stored end of yesterday with a requested later end throws, while shortening it, or
            // extending one that has not yet expired, is allowed.
            if (promotion.ValidToDate.Date < promotionInfo.ValidToDate.Date && promotion.ValidToDate.Date < DateTime.UtcNow.Date)
            {
                throw BusinessRulesCode.PromotionExpiredCanNotExtendVigency.NewBusinessException();
            }

            // Same ordering rule as on creation, checked against the requested dates: the end day
            // must come after the start day.
            if (promotionInfo.ValidToDate.Date <= promotionInfo.ValidSinceDate.Date)
            {
                throw BusinessRulesCode.PromotionToDateMinorSinceDate.NewBusinessException();
            }

            TrimPromotion(promotionInfo);

            // Copies the DTO's fields onto the loaded entity. After that, the groups and the apply
            // rules are reconciled against the DTO, and all of it is staged, not saved.
            PromotionAdapter.AdaptToPromotion(promotionInfo, promotion);

            // groups
            this.UpdateGroupsAndDetails(promotion, promotionInfo);

            //applies to
            this.UpdateApplies(promotion, promotionInfo);

            this.ViewPromotions.Modify(promotion);

            return promotion;
        }

        /// <summary>
        /// Deactivate the given Promotion.
        /// </summary>
        public bool DeactivatePromotion(PromotionDto promotionInfo)
        {
            // DisablePromotion throws rather than returning on any failed rule, and on success it
            // always sets DeactivatedDate. So this returns true whenever it returns at all.
            Promotion promotion = this.DisablePromotion(promotionInfo);
            this.context.ApplyChanges(false);
            return promotion.DeactivatedDate != null;
        }

        /// <summary>
        /// Disable the given promotion.
        /// </summary>
        public Promotion DisablePromotion(PromotionDto promotionInfo)
        {
            Promotion promotion = GetPromotion(promotionInfo.Id);
            if (promotion == null)
            {
                throw BusinessRulesCode.PromotionNotExists.NewBusinessException();
            }

            // A note is required only when the caller sends a DeactivatedDate. The DTO's date is
            // not stored; the server's current UTC time is stored in its place.
            if (promotionInfo.DeactivatedDate != null && string.IsNullOrWhiteSpace(promotionInfo.DeactivateNote))
            {
                throw BusinessRulesCode.PromotionDeactivateNote.NewBusinessException();
            }

            // Only a promotion that was activated at some point can be deactivated. These checks
            // do not stop a second deactivation, which overwrites the note and the date.
            if (promotion.ActivatedDate == null)
            {
                throw BusinessRulesCode.PromotionCanNotDeactivate.NewBusinessException();
            }

            // Normalizes Name and Description on the DTO as well, although only the note is copied
            // onto the entity here.
            TrimPromotion(promotionInfo);

            promotion.DeactivateNote = promotionInfo.DeactivateNote;
            promotion.DeactivatedDate = DateTimeOffset.UtcNow;

            this.ViewPromotions.Modify(promotion);

            return promotion;
        }

        /// <summary>
        /// Activate the given Promotion.
        /// </summary>
        public bool ActivatePromotion(PromotionDto promotionInfo)
        {
            // The result is true whenever EnablePromotion returns, since it sets ActivatedDate
            // just before returning.
            Promotion promotion = this.EnablePromotion(promotionInfo);
            this.context.ApplyChanges(false);
            return promotion.ActivatedDate != null;
        }
        
        /// <summary>
        /// Enable the given promotion.
        /// </summary>
        public Promotion EnablePromotion(PromotionDto promotionInfo)
        {
            Promotion promotion = this.GetPromotion(promotionInfo.Id);
            if (promotion == null)
            {
                throw BusinessRulesCode.PromotionNotExists.NewBusinessException();
            }

            // Activation moves one way only. A promotion that is currently active raises
            // PromotionActivated, and any promotion that carries a DeactivatedDate can never be
            // activated again.
            if (promotion.ActivatedDate != null && promotion.DeactivatedDate == null)
            {
                throw BusinessRulesCode.PromotionActivated.NewBusinessException();
            }

            if (promotion.DeactivatedDate != null)
            {
                throw BusinessRulesCode.PromotionCanNotActivate.NewBusinessException();
            }

            // Compared against the server's local date. A promotion whose end day is today can
            // still be activated; one that ended yesterday cannot.
            if (promotion.ValidToDate.Date < DateTime.Today)
            {
                throw BusinessRulesCode.PromotionExpired.NewBusinessException();
            }
            promotion.ActivatedDate = DateTimeOffset.UtcNow;
            this.ViewPromotions.Modify(promotion);

            return promotion;
        }

        /// <summary>
        /// Get the promotion by the given id.
        /// </summary>
        public Promotion GetPromotion(int promotionId)
        {
            // Callers treat a null result as "not found" and raise PromotionNotExists.
            return this.ViewPromotions.Get(promotionId);
        }
        
        /// <summary>
        /// Get the higher promotion id of the promotions saved.
        /// </summary>
        public int GetMaxPromotionId()
        {
            // The cast to int? makes Max return null on an empty set instead of throwing, so with
            // no promotions stored the result is 0.
            return this.ViewPromotions.GetAll().Max(p => (int?)p.Id) ?? 0;
        }

        /// <summary>
        /// Query promotion information by the given parameters.
        /// </summary>
        /// <returns>promotion information</returns>
        public IEnumerable<Promotion> QueryPromotion(
            int pageIndex,
            int pageSize,
            ICollection<SortInfo> sortInfo,
            FilterInfo filterInfo)
        {
            // Builds the ordering list from the caller's SortInfo entries in their given order.
            // Each field name is matched without regard to case, and any name that is not
            // recognized is ignored.
            var orderings = new List<VallaLio.Seed.NLayer.Data.Ordering.IOrderByExpression<Promotion>>();
            foreach (SortInfo sort in sortInfo)
            {
                if (sort.Field.Equals(nameof(Promotion.Name), StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new VallaLio.Seed.NLayer.Data.Ordering.OrderByExpression<Promotion, string>(pt => pt.Name, sort.Direction));
                }

                if (sort.Field.Equals(
                    nameof(Promotion.Description),
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(
                        new VallaLio.Seed.NLayer.Data.Ordering.OrderByExpression<Promotion, string>(
                            pt => pt.Description,
                            sort.Direction));
                }

                // The external names "ActiveDate" and "DisabledDate" map to the ActivatedDate and
                // DeactivatedDate properties.
                if (sort.Field.Equals(
                    "ActiveDate",
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(
                        new VallaLio.Seed.NLayer.Data.Ordering.OrderByExpression<Promotion, DateTimeOffset?>(
                            pt => pt.ActivatedDate,
                            sort.Direction));
                }

                if (sort.Field.Equals(
                    "DisabledDate",
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(
                        new VallaLio.Seed.NLayer.Data.Ordering.OrderByExpression<Promotion, DateTimeOffset?>(
                            pt => pt.DeactivatedDate,
                            sort.Direction));
                }

                if (sort.Field.Equals(
                    nameof(Promotion.OnlyLoyal),
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(
                        new VallaLio.Seed.NLayer.Data.Ordering.OrderByExpression<Promotion, bool>(
                            pt => pt.OnlyLoyal,
                            sort.Direction));
                }

                if (sort.Field.Equals(
                    nameof(Promotion.ValidSinceDate),
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(
                        new VallaLio.Seed.NLayer.Data.Ordering.OrderByExpression<Promotion, DateTimeOffset>(
                            pt => pt.ValidSinceDate,
                            sort.Direction));
                }

                if (sort.Field.Equals(
                    nameof(Promotion.ValidToDate),
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(
                        new VallaLio.Seed.NLayer.Data.Ordering.OrderByExpression<Promotion, DateTimeOffset>(
                            pt => pt.ValidToDate,
                            sort.Direction));
                }

                if (sort.Field.Equals(
                    nameof(Promotion.Id),
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(
                        new VallaLio.Seed.NLayer.Data.Ordering.OrderByExpression<Promotion, int>(
                            pt => pt.Id,
                            sort.Direction));
                }
            }

            // Paging, ordering and filtering are all handed to the view in a single query, using
            // the same specification that CountPromotion uses.
            return this.ViewPromotions.Query(
                pageIndex,
                pageSize,
                orderings.ToArray(),
                GetPromotionSpecification(filterInfo, this.context));
        }

        /// <summary>
        /// Query promotion information by the given parameters.
        /// </summary>
        /// <returns>promotion information</returns>
        public IEnumerable<Promotion> QueryPromotion(
            int pageIndex,
            int pageSize,
            ICollection<SortInfo> sortInfo,
            FilterInfo filterInfo,
            Guid branchOfficeId)
        {
            // Loads every promotion matching the filter, as one page of int.MaxValue rows, because
            // the branch rules can only be checked in memory after loading.
            IEnumerable<Promotion> promotions = this.QueryPromotion(
                1,
                int.MaxValue,
                sortInfo,
                filterInfo);

            // Pages after the branch filter is applied, with pageIndex starting at 1. For example,
            // pageIndex 3 with pageSize 10 skips 20 promotions and takes the next 10.
            return this.PromotionsApplies(promotions, branchOfficeId).Skip((pageIndex - 1) * pageSize).Take(pageSize);
        }

        /// <summary>
        /// Count the promotions matching the given filter.
        /// </summary>
        public int CountPromotion(FilterInfo filterInfo)
        {
            // Counts with the same filter specification as the paged QueryPromotion, without any
            // branch filtering.
            return this.ViewPromotions.Count(GetPromotionSpecification(filterInfo, this.context));
        }

        /// <summary>
        /// Count the groups of the given promotion.
        /// </summary>
        public int CountPromotionGroup(int promotionId)
        {
            // Counts the group rows whose PromotionId equals the given id.
            return this.ViewPromotionGroups.Count(g => g.PromotionId.Equals(promotionId));
        }

        /// <summary>
        /// Count the details of the given promotion group.
        /// </summary>
        public int CountPromotionDetail(int promotionGroupId)
        {
            // Counts the detail rows whose PromotionGroupId equals the given id.
            return this.ViewPromotionDetails.Count(d => d.PromotionGroupId.Equals(promotionGroupId));
        }

        /// <summary>
        /// Get the promotions valid since the given date for the point of sale.
        /// </summary>
        public IEnumerable<Result032> GetPromotionValidSinceDateForPos(
            DateTime date,
            int time,
            string startingDate,
            string expiringDate,
            string startingMinute,
            string expiringMinute)
        {
            // The values are passed to Query035 by position, so the array order must match that
            // query's parameters. The date is cut to its day part.
            return this.context.ExecuteQuery<Result032, Query035>(
                new object[] { date.Date, time, startingDate, expiringDate, startingMinute, expiringMinute });
        }

        /// <summary>
        /// Get the number of times each special promotion is still available for the given customer.
        /// </summary>
        public Dictionary<int, int> PromotionCustomerByAvailability(string uidCode, string uidSerie, Guid branchOfficeId, string zoneInfo)
        {
            // Maps each promotion Id to the number of uses still open to the customer identified
            // by uidCode and uidSerie. A promotion with nothing left, and no customer-specific
            // grant, gets no entry.
            var availability = new Dictionary<int, int>();
            // zoneInfo must be a string produced by TimeZoneInfo.ToSerializedString. It sets the
            // local "now" used by the active-promotion and customer specifications.
            TimeZoneInfo timeZone = TimeZoneInfo.FromSerializedString(zoneInfo);
            var customerService = new CustomerService(this.context);
            var customerPromotions = new List<CustomerPromotion>();

            // Promotions that are active right now in that time zone, flagged CustomerSpecial, and
            // carrying a per-customer usage limit in EnabledForCustomer.
            List<Promotion> promotions = this.context.GetView<Promotion, int>().Query(
                new AndSpecification<Promotion>(
                    SpecPromotionByActiveWithForCustomer(this.context, timeZone),
                    new DirectSpecification<Promotion>(p => p.CustomerSpecial.Equals(true) && p.EnabledForCustomer.HasValue)))
                .ToList();

            // A null specification leaves customerPromotions empty, so only the general special
            // promotions above are counted.
            Specification<CustomerPromotion> customerSpecification = customerService.SpecCustomerPromotion(uidCode, uidSerie, timeZone);
            if (customerSpecification != null)
            {
                customerPromotions = this.context.GetView<CustomerPromotion, int>().Query(customerSpecification).ToList();
                if (customerPromotions.Any())
                {
                    // Each CustomerPromotion row adds its promotion to the list, so the same
                    // promotion can appear more than once.
                    promotions.AddRange(customerPromotions.Select(this.GetPromotionOfCustomer));
                }
            }

            if (promotions.Any())
            {
                // The redemption lookup covers the widest span of all collected promotions: the
                // earliest start and the latest end.
                DateTime sinceDate = promotions.Select(p => p.ValidSinceDate).Min();
                DateTime toDate = promotions.Select(p => p.ValidToDate).Max();
                // Builds a concatenated id list for the query. For example, ids 4 and 9 give
                // "<i>4</i><i>9</i>".
                string promotionIds = string.Join(
                    string.Empty,
                    promotions.Select(r => "<i>" + r.Id.ToString(CultureInfo.InvariantCulture) + "</i>"));

                // Arguments are positional for Query034. The upper date passed is one day after
                // the latest ValidToDate.
                Result034[] redeemed = this.context.ExecuteQuery<Result034, Query034>(
                    new object[] { sinceDate, toDate.AddDays(1d), uidCode, uidSerie, promotionIds }).ToArray();

                // Each promotion yielded by Distinct is scored on its own. If the same Id still
                // comes through more than once, the amounts are added together at the end of the
                // loop.
                foreach (Promotion promotion in promotions.Distinct())
                {
                    int redeemedCount = redeemed.Count(r => r.PromotionId == promotion.Id);
                    int available = 0;

                    // While redemptions stay under the limit, the remainder is what is left. For
                    // example, EnabledForCustomer 3 with 1 redemption gives 2.
                    if (promotion.EnabledForCustomer.HasValue && redeemedCount < promotion.EnabledForCustomer)
                    {
                        available = promotion.EnabledForCustomer.GetValueOrDefault() - redeemedCount;
                    }
                    else
                    {
                        // Once the limit is used up, the promotion counts only through
                        // customer-specific grants. With no grants it is left out of the
                        // dictionary completely, rather than being entered with 0.
                        if (!customerPromotions.Any())
                        {
                            continue;
                        }

                        // Counts the grant rows for this promotion. Two CustomerPromotion rows for
                        // Id 7 give 2.
                        available += customerPromotions.Count(cp => cp.PromotionId.Equals(promotion.Id));
                    }

                    // Adds to an existing entry instead of calling Add, which would throw on a
                    // repeated key.
                    if (availability.ContainsKey(promotion.Id))
                    {
                        availability[promotion.Id] += available;
                    }
                    else
                    {
                        availability.Add(promotion.Id, available);
                    }
                }
            }

            return availability;
        }

        private Promotion GetPromotionOfCustomer(CustomerPromotion customerPromotion)
        {
            // Resolves the promotion that a customer grant points to, taking the first promotion
            // whose Id matches.
            return this.context.GetView<Promotion, int>().GetFirst(p => p.Id.Equals(customerPromotion.PromotionId));
        }

        /// <summary>
        /// Keeps the promotions that apply to the given branch office. Rule tiers are checked from
        /// most specific to most general: branch office, city, franchise group, state, region,
        /// country. The first tier that matches decides, and a matching exclusion removes the
        /// promotion.
        /// </summary>
        private IEnumerable<Promotion> PromotionsApplies(IEnumerable<Promotion> promotions, Guid branchOfficeId)
        {
            var franchiseService = new FranchiseService(this.context);
            var regionService = new RegionService(this.context);

            // The branch, its address location and that location's region supply every id compared
            // against below. The branch must exist, because its Address is dereferenced without a
            // check.
            BranchOffice branch = franchiseService.GetBranchOffice(branchOfficeId);
            RegionLocation regionLocation = regionService.GetRegionLocationByLocationId(branch.Address.LocationId);

            var toDelete = new List<Promotion>();

            // Works on a materialized copy. The final filter at the end enumerates the promotions
            // again and compares by Id against toDelete.
            foreach (var promo in promotions.ToList())
            {
                // Becomes true once some current rule has matched this branch, whether it includes
                // or excludes. Every tier after the branch tier stops checking once this is set.
                var result = false;
                // branche offices      
                foreach (var applies in promo.AppliesTo.OfType<PromotionApplyBranchOffice>().Where(ap => !ap.DeactivatedDate.HasValue))
                {
                    // A rule without its own dates takes the promotion's dates. This assigns the
                    // values onto the loaded rule objects themselves.
                    if (applies.ValidSinceDate == null)
                    {
                        applies.ValidSinceDate = promo.ValidSinceDate;
                    }
                    if (applies.ValidToDate == null)
                    {
                        applies.ValidToDate = promo.ValidToDate;
                    }
                    // Only rules whose window contains today's local server date take part; the
                    // same test appears in every tier.
                    if (applies.ValidSinceDate <= DateTime.Today && applies.ValidToDate >= DateTime.Today)
                    {
                        // The branch tier does not check result, so every current rule for this
                        // branch is applied. An exclusion here always puts the promotion in
                        // toDelete, even if another branch rule included it.
                        if (applies.BranchOfficeId == branch.Id && applies.Include)
                        {
                            result = true;
                        }
                        else if (!applies.Include && applies.BranchOfficeId == branch.Id)
                        {
                            result = true;
                            toDelete.Add(promo);
                        }
                    }
                }

                // locations City
                foreach (var applies in promo.AppliesTo.OfType<PromotionApplyLocation>().Where(
                    ap => !ap.DeactivatedDate.HasValue 
                          && ap.Location.LocationTypeCode.Equals(CodeConst.LocationType.City.Code) 
                          && ap.LocationId == branch.Address.Location.Id))
                {
                    // City tier: the Where clause has already limited it to current rules whose
                    // location is a city and is the branch's own location, so its exclusion branch
                    // needs no further id test.
                    if (applies.ValidSinceDate == null)
                    {
                        applies.ValidSinceDate = promo.ValidSinceDate;
                    }
                    if (applies.ValidToDate == null)
                    {
                        applies.ValidToDate = promo.ValidToDate;
                    }
                    if (applies.ValidSinceDate <= DateTime.Today && applies.ValidToDate >= DateTime.Today)
                    {
                        // An inclusion counts only if no branch-office rule decided first.
                        if (applies.Include && !result && applies.LocationId == branch.Address.Location.Id)
                        {
                            result = true;
                        }
                        else if (!applies.Include && !result)
                        {
                            result = true;
                            toDelete.Add(promo);
                        }
                    }
                }

                // Franchise groups
                foreach (var applies in promo.AppliesTo.OfType<PromotionApplyFranchiseGroup>().Where(ap => !ap.DeactivatedDate.HasValue))
                {
                    // Franchise group tier: compares the rule's FranchiseGroupId with the branch's
                    // franchise group.
                    if (applies.ValidSinceDate == null)
                    {
                        applies.ValidSinceDate = promo.ValidSinceDate;
                    }
                    if (applies.ValidToDate == null)
                    {
                        applies.ValidToDate = promo.ValidToDate;
                    }
                    if (applies.ValidSinceDate <= DateTime.Today && applies.ValidToDate >= DateTime.Today)
                    {
                        // For example, a promotion that includes franchise group 5 is kept for any
                        // branch in group 5, unless a branch or city rule has already excluded it.
                        if (applies.Include && !result && applies.FranchiseGroupId == branch.FranchiseGroupId)
                        {
                            result = true;
                        }
                        else if (!applies.Include && !result && applies.FranchiseGroupId == branch.FranchiseGroupId)
                        {
                            result = true;
                            toDelete.Add(promo);
                        }
                    }
                }

                // locations Estates
                foreach (var applies in promo.AppliesTo.OfType<PromotionApplyLocation>().Where(
                    ap => !ap.DeactivatedDate.HasValue 
                          && ap.Location.LocationTypeCode.Equals(CodeConst.LocationType.State.Code)
                          && ap.LocationId == branch.Address.Location.ParentLocationId))
                {
                    // State tier: the Where clause matches state rules whose location is the
                    // parent of the branch's location.
                    if (applies.ValidSinceDate == null)
                    {
                        applies.ValidSinceDate = promo.ValidSinceDate;
                    }
                    if (applies.ValidToDate == null)
                    {
                        applies.ValidToDate = promo.ValidToDate;
                    }
                    if (applies.ValidSinceDate <= DateTime.Today && applies.ValidToDate >= DateTime.Today)
                    {
                        // The Where clause already fixed the location, so an inclusion needs only
                        // the !result check.
                        if (applies.Include && !result)
                        {
                            result = true;
                        }
                        else if (!applies.Include && !result &&
                                 applies.Location.LocationTypeCode.Equals(CodeConst.LocationType.State.Code) &&
                                 applies.LocationId == branch.Address.Location.ParentLocationId)
                        {
                            result = true;
                            toDelete.Add(promo);
                        }
                    }
                }

                // Regions
                foreach (var applies in promo.AppliesTo.OfType<PromotionApplyRegion>().Where(ap => !ap.DeactivatedDate.HasValue))
                {
                    // Region tier: compares against the region looked up for the branch's
                    // location.
                    if (applies.ValidSinceDate == null)
                    {
                        applies.ValidSinceDate = promo.ValidSinceDate;
                    }
                    if (applies.ValidToDate == null)
                    {
                        applies.ValidToDate = promo.ValidToDate;
                    }
                    if (applies.ValidSinceDate <= DateTime.Today && applies.ValidToDate >= DateTime.Today)
                    {
                        // Example of precedence: a promotion that includes the branch's region but
                        // also has a city rule excluding the branch's city is decided at the city
                        // tier. The city exclusion wins and this tier is skipped.
                        if (applies.Include && !result && applies.RegionId == regionLocation.Region.Id)
                        {
                            result = true;
                        }
                        else if (!applies.Include && !result && applies.RegionId == regionLocation.Region.Id)
                        {
                            result = true;
                            toDelete.Add(promo);
                        }
                    }
                }

                // locations countries
                foreach (var applies in promo.AppliesTo.OfType<PromotionApplyLocation>().Where(
                    ap => !ap.DeactivatedDate.HasValue  
                          && ap.Location.LocationTypeCode.Equals(CodeConst.LocationType.Country.Code)
                          && ap.LocationId == (branch.Address.Location.ParentLocation.ParentLocationId)))
                {
                    // Country tier: matches country rules whose location is the grandparent of the
                    // branch's location, that is, the parent of its parent.
                    if (applies.ValidSinceDate == null)
                    {
                        applies.ValidSinceDate = promo.ValidSinceDate;
                    }
                    if (applies.ValidToDate == null)
                    {
                        applies.ValidToDate = promo.ValidToDate;
                    }
                    if (applies.ValidSinceDate <= DateTime.Today && applies.ValidToDate >= DateTime.Today)
                    {
                        // An inclusion at the broadest tier counts only when no more specific tier
                        // has decided.
                        if (applies.Include && !result)
                        {
                            result = true;
                        }
                        else if (!applies.Include && !result)
                        {
                            result = true;
                            toDelete.Add(promo);
                        }
                    }
                }

                // A promotion with no current rule matching the branch at any tier is dropped.
                if (!result)
                {
                    toDelete.Add(promo);
                }
            }

            // Keeps a promotion only when its Id is not in toDelete, so one exclusion removes it
            // even after an inclusion matched.
            return promotions.ToList().Where(p => toDelete.Any(y => y.Id == p.Id) == false);
        }

        private void UpdateApplies(Promotion promotion, PromotionDto promotionInfo)
        {
            // Turns the DTO rules into new entity objects, using the same type dispatch as
            // NewPromotion and the same skipping of unknown types.
            var actual = new List<PromotionApply>();
            foreach (PromotionApplyDto promotionApplyDto in promotionInfo.PromotionApplyDtos)
            {
                if (promotionApplyDto.Type.Equals(CodeConst.PromotionApplyTypeTable.BranchOffice.Code))
                {
                    actual.Add(PromotionApplyAdapter.AdaptTo<PromotionApplyBranchOffice>(promotionApplyDto));
                }
                else if (promotionApplyDto.Type.Equals(CodeConst.PromotionApplyTypeTable.FranchiseGroup.Code))
                {
                    actual.Add(PromotionApplyAdapter.AdaptTo<PromotionApplyFranchiseGroup>(promotionApplyDto));
                }
                else if (promotionApplyDto.Type.Equals(CodeConst.PromotionApplyTypeTable.Location.Code))
                {
                    actual.Add(PromotionApplyAdapter.AdaptTo<PromotionApplyLocation>(promotionApplyDto));
                }
                else if (promotionApplyDto.Type.Equals(CodeConst.PromotionApplyTypeTable.Region.Code))
                {
                    actual.Add(PromotionApplyAdapter.AdaptTo<PromotionApplyRegion>(promotionApplyDto));
                }
            }

            var removed = new List<int>();
            // A currently active rule whose Id is missing from the DTO list is marked for
            // deactivation after the loop.
            foreach (PromotionApply applies in promotion.AppliesTo.Where(a => !a.DeactivatedDate.HasValue))
            {
                if (promotionInfo.PromotionApplyDtos.FirstOrDefault(g => g.Id == applies.Id) == null)
                {
                    removed.Add(applies.Id);
                }
            }

            foreach (var applyTo in actual)
            {
                // A rule that already exists is never edited in place. The stored row is
                // deactivated with the current time, and a copy with Id 0 is added, so each edit
                // leaves history behind. For example, editing rule 12 deactivates row 12 and
                // inserts a new row.
                if (applyTo.Id != 0)
                {
                    PromotionApply p = this.ViewPromotionApplys.Get(applyTo.Id);
                    p.DeactivatedDate = DateTimeOffset.Now;
                    this.ViewPromotionApplys.Modify(p);

                    applyTo.DeactivatedDate = null;
                    applyTo.Id = 0;
                    // The copy keeps the PromotionId of the stored row it replaces.
                    applyTo.PromotionId = p.PromotionId;
                    this.ViewPromotionApplys.Add(applyTo);
                }
                else
                {
                    // A rule that is new in the DTO is linked to this promotion and starts active.
                    applyTo.PromotionId = promotion.Id;
                    applyTo.DeactivatedDate = null;
                    this.ViewPromotionApplys.Add(applyTo);
                }
            }

            // Removed rules are only deactivated, never deleted. Ids come from active rules, so
            // Get is expected to find them.
            foreach (int id in removed)
            {
                PromotionApply p = this.ViewPromotionApplys.Get(id);
                p.DeactivatedDate = DateTimeOffset.Now;
                this.ViewPromotionApplys.Modify(p);
            }
        }

        private void UpdateGroupsAndDetails(Promotion promotion, PromotionDto promotionInfo)
        {
            // Existing groups with a matching DTO are updated in place; those without one are
            // collected and removed after the loop, so nothing is removed while promotion.Groups
            // is being enumerated.
            List<int> removedPromotionGroups = new List<int>();
            // Remove groupsToRemove
            foreach (PromotionGroup promotionGroup in promotion.Groups)
            {
                PromotionGroupDto promotionGroupDto =
                    promotionInfo.Groups.FirstOrDefault(g => g.Id == promotionGroup.Id);
                if (promotionGroupDto == null)
                {
                    removedPromotionGroups.Add(promotionGroup.Id);
                }
                else
                {
                    this.UpdatePromotionGroup(promotionGroupDto);
                }
            }

            // DTO groups with Id 0 are new and are attached by PromotionId. DTO groups with an Id
            // that does not belong to this promotion are ignored.
            foreach (PromotionGroup newGroup in promotionInfo.Groups.Where(g => g.Id == 0)
                .Select(g => PromotionAdapter.AdaptToPromotionGroup(g)))
            {
                newGroup.PromotionId = promotion.Id;
                this.NewPromotionGroup(newGroup);
            }

            // Each removal also removes the group's details first.
            foreach (int promotionGroupId in removedPromotionGroups)
            {
                this.RemovePromotionGroup(promotionGroupId);
            }
        }

        private void NewPromotionGroup(PromotionGroup group)
        {
            this.ViewPromotionGroups.Add(group);
        }

        private void UpdatePromotionGroup(PromotionGroupDto actual)
        {
            // The group must exist, because Get's result is used without a null check. Amount and
            // UnitPrice are overwritten from the DTO.
            PromotionGroup promotionGroup = this.ViewPromotionGroups.Get(actual.Id);
            promotionGroup.Amount = actual.Amount;
            promotionGroup.UnitPrice = actual.UnitPrice;

            // Remove detailsToRemove
            var removedDetails = new List<PromotionDetail>();
            foreach (PromotionDetail promotionDetail in promotionGroup.Details)
            {
                PromotionDetailDto promotionDetailDto = actual.Details.FirstOrDefault(d => d.Id == promotionDetail.Id);
                if (promotionDetailDto == null)
                {
                    removedDetails.Add(promotionDetail);
                }
                else
                {
                    this.UpdatePromotionGroupDetail(promotionDetailDto);
                }
            }

            // Details follow the same matching as groups: matched by Id are updated, Id 0 is added
            // to this group, and unmatched existing ones are removed afterwards.
            var newDetailsToAdd = actual.Details.Where(d => d.Id == 0)
                .Select(d => PromotionAdapter.AdaptToPromotionDetail(d));
            foreach (PromotionDetail newDetail in newDetailsToAdd)
            {
                newDetail.PromotionGroupId = promotionGroup.Id;
                this.NewPromotionGroupDetail(newDetail);
            }

            foreach (PromotionDetail removedDetail in removedDetails)
            {
                this.RemovePromotionGroupDetail(removedDetail.Id);
            }

            // The group's own field changes are staged after its details are reconciled.
            this.ViewPromotionGroups.Modify(promotionGroup);
        }

        private void RemovePromotionGroup(int promotionGroupId)
        {
            // A group that is already gone is skipped without an error.
            PromotionGroup promotionGroup = this.ViewPromotionGroups.Get(promotionGroupId);
            if (promotionGroup == null)
            {
                return;
            }

            // The detail ids are copied to a list first, so removing details does not disturb
            // enumeration of promotionGroup.Details.
            var removedDetailIds = promotionGroup.Details.Select(detail => detail.Id).ToList();
            // remove details
            foreach (int detailId in removedDetailIds)
            {
                this.RemovePromotionGroupDetail(detailId);
            }

            // remove group
            this.ViewPromotionGroups.Remove(promotionGroup);
        }

        private void NewPromotionGroupDetail(PromotionDetail detail)
        {
            this.ViewPromotionDetails.Add(detail);
        }

        private void UpdatePromotionGroupDetail(PromotionDetailDto actualDetail)
        {
            // Only ArticleId is editable on a detail; the detail must exist.
            PromotionDetail promotionDetail = this.ViewPromotionDetails.Get(actualDetail.Id);
            promotionDetail.ArticleId = actualDetail.ArticleId;
            this.ViewPromotionDetails.Modify(promotionDetail);
        }

        private void RemovePromotionGroupDetail(int promotionDetailId)
        {
            // A detail that is already gone is skipped without an error.
            PromotionDetail promotionDetail = this.ViewPromotionDetails.Get(promotionDetailId);
            if (promotionDetail == null)
            {
                return;
            }

            this.ViewPromotionDetails.Remove(promotionDetail);
        }

        private static string FirstToCapital(string data)
        {
            // Null, empty and all-whitespace input is returned unchanged.
            if (string.IsNullOrWhiteSpace(data))
            {
                return data;
            }

            char[] letters = data.ToCharArray();
            // Only the first character is upper-cased, culture-invariantly, and the rest is left
            // as it was. For example, "summer sale" becomes "Summer sale".
            letters[0] = letters[0].ToString(CultureInfo.InvariantCulture).ToUpperInvariant().ToCharArray()[0];
            return new string(letters);
        }

        private static void TrimPromotion(PromotionDto promotionInfo)
        {
            // A blank note becomes null. Otherwise the note, like Name and Description, is trimmed
            // and capitalized, and the caller's DTO is changed in place.
            promotionInfo.DeactivateNote = string.IsNullOrWhiteSpace(promotionInfo.DeactivateNote)
                ? null
                : FirstToCapital(promotionInfo.DeactivateNote.Trim());
            promotionInfo.Description = FirstToCapital(promotionInfo.Description.Trim());
            promotionInfo.Name = FirstToCapital(promotionInfo.Name.Trim());
        }

        private static Specification<Promotion> GetPromotionSpecification(
            FilterInfo filterInfo,
            IDataContext context)
        {
            // Starts from a specification that matches everything, so a null filter or an
            // unrecognized Spec name returns all promotions. Spec is compared without regard to
            // case and can equal only one name, so at most one clause is added.
            Specification<Promotion> specification = new TrueSpecification<Promotion>();
            if (filterInfo != null)
            {
                if (filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                {
                    specification &= SpecPromotionByFullSearch(filterInfo.Value);
                }

                if (filterInfo.Spec.Equals("Active", StringComparison.InvariantCultureIgnoreCase))
                {
                    // For the time-based filters, Value carries a serialized TimeZoneInfo rather
                    // than search text.
                    var timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    specification &= SpecPromotionByActive(context, timeZone);
                }

                if (filterInfo.Spec.Equals("ListPromotion", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(filterInfo.Value))
                {
                    // Value is a comma-separated id list. For example, "3,7" filters to ids 3 and
                    // 7, while a part that is not numeric makes int.Parse throw.
                    specification &= SpecPromotionByActiveForCustomer(new List<int>(filterInfo.Value.Split(',').Select(int.Parse)));
                }

                if (filterInfo.Spec.Equals("Available", StringComparison.InvariantCultureIgnoreCase))
                {
                    var timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    specification &= SpecPromotionByAvailable(timeZone);
                }

                if (filterInfo.Spec.Equals("AvailableNotActive", StringComparison.InvariantCultureIgnoreCase))
                {
                    var timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    specification &= SpecPromotionByVigencyNotActivated(timeZone);
                }

                if (filterInfo.Spec.Equals("StartingVigencyAndNotActive", StringComparison.InvariantCultureIgnoreCase))
                {
                    var timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    specification &= SpecStartingVigencyAndNotActive(timeZone);
                }

                if (filterInfo.Spec.Equals("SpecPromotionByTag", StringComparison.InvariantCultureIgnoreCase))
                {
                    specification &= SpecPromotionByTag(filterInfo.Value);
                }

                if (filterInfo.Spec.Equals("AvailableActiveAndVigency", StringComparison.InvariantCultureIgnoreCase))
                {
                    var timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    specification &= SpecPromotionAvailableActiveAndVigency(timeZone);
                }
            }

            return specification;
        }

        private static Specification<Promotion> SpecPromotionByFullSearch(string value)
        {
            // Matches a Name or Description containing the value, case-insensitively through
            // ToLower. If the value also parses as an integer, an exact Id match is added. For
            // example, "12" matches promotion 12 or any name containing "12".
            Specification<Promotion> specification = new DirectSpecification<Promotion>(
                e => e.Name.ToLower().Contains(value.ToLower()));
            specification |= new DirectSpecification<Promotion>(
                e => e.Description.ToLower().Contains(value.ToLower()));
            int valueConverted;
            if (int.TryParse(value, out valueConverted))
            {
                specification |= new DirectSpecification<Promotion>(e => e.Id.Equals(valueConverted));
            }

            return specification;
        }

        private static Specification<Promotion> SpecPromotionByActiveForCustomer(IEnumerable<int> promotionIds)
        {
            return new DirectSpecification<Promotion>(p => promotionIds.Contains(p.Id));
        }

        private static Specification<Promotion> SpecPromotionByAvailable(TimeZoneInfo timeZone)
        {
            // Local wall-clock time for the zone: current UTC time plus that zone's current
            // offset. Only its date part is used here.
            var date = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow));
            DateTime nowDate = date.Date;
            // Currently active and not yet past its end day; the start date is not checked.
            return new DirectSpecification<Promotion>(p => p.ActivatedDate.HasValue 
            && !p.DeactivatedDate.HasValue 
            && nowDate <= p.ValidToDate);
        }

        private static Specification<Promotion> SpecPromotionByVigencyNotActivated(TimeZoneInfo timeZone)
        {
            var date = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow));
            DateTime nowDate = date.Date;
            // Not deactivated and not yet ended; activation state is not checked.
            Specification<Promotion> specification = new DirectSpecification<Promotion>(p => !p.DeactivatedDate.HasValue);
            specification &= new DirectSpecification<Promotion>(p => nowDate <= p.ValidToDate);
            return specification;
        }

        private static Specification<Promotion> SpecPromotionAvailableActiveAndVigency(TimeZoneInfo timeZone)
        {
            var now = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow));
            // Here the start test compares the full local date-time, not only the date, with
            // ValidSinceDate.
            Specification<Promotion> specification = new DirectSpecification<Promotion>(
                p => p.ActivatedDate.HasValue && !p.DeactivatedDate.HasValue);
            specification &= new DirectSpecification<Promotion>(p => now >= p.ValidSinceDate);
            specification &= new DirectSpecification<Promotion>(p => now.Date <= p.ValidToDate);
            return specification;
        }

        private static Specification<Promotion> SpecStartingVigencyAndNotActive(TimeZoneInfo timeZone)
        {
            var date = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow));
            DateTime nowDate = date.Date;
            // Never activated and not yet ended.
            Specification<Promotion> specification = new DirectSpecification<Promotion>(p => !p.ActivatedDate.HasValue );
            specification &= new DirectSpecification<Promotion>(p => nowDate <= p.ValidToDate);
            return specification;
        }

        private static Specification<Promotion> SpecPromotionByTag(string value)
        {
            // Matches the whole Tags value ignoring case, not a single tag inside it.
            return new DirectSpecification<Promotion>(p => p.Tags.Equals(value, StringComparison.CurrentCultureIgnoreCase));
        }

        private static Specification<Promotion> SpecPromotionByActive(IDataContext context, TimeZoneInfo timeZone)
        {
            Specification<Promotion> activeSpecification = SpecPromotionByActiveWithForCustomer(context, timeZone);
            // Adds to the general active rules: no per-customer limit and not CustomerSpecial.
            // This excludes exactly what PromotionCustomerByAvailability selects.
            return new AndSpecification<Promotion>(activeSpecification
                , new DirectSpecification<Promotion>(r => !r.EnabledForCustomer.HasValue && r.CustomerSpecial.Equals(false)));
        }

        private static Specification<Promotion> SpecPromotionByActiveWithForCustomer(IDataContext context, TimeZoneInfo timeZone)
        {
            // Builds the "running right now" rule: activated and not deactivated, within its date
            // range, within its minute window, and allowed on today's holiday status and weekday.
            var date = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow));
            DateTime nowDate = date.Date;
            // Minutes since local midnight. For example, 14:30 gives 870, and tomorrowMins is then
            // 2310.
            int nowMins = date.Minute + (date.Hour * 60);
            int tomorrowMins = 1440 + nowMins;

            var calendarService = new CalendarService(context);
            bool isHoliday = calendarService.QueryCalendarDay(nowDate)
                .Any(r => r.CalendarDateType.Equals(
                    CodeConst.CalendarDateType.Holiday.Code,
                    StringComparison.InvariantCultureIgnoreCase));
            DayOfWeek dayOfWeek = nowDate.DayOfWeek;

            //promotion active
            Specification<Promotion> specification = new DirectSpecification<Promotion>(
                p => p.ActivatedDate.HasValue && !p.DeactivatedDate.HasValue);

            //promotion vigency start & end
            specification &= new DirectSpecification<Promotion>(
                p => p.ValidSinceDate <= nowDate && nowDate <= p.ValidToDate);
            // The second test matches minute windows that run past 1440. For example, a window
            // from 1320 (22:00) to 1560 (02:00 next day) at 01:00 local time has nowMins 60 and
            // tomorrowMins 1500, so it matches.
            specification &= new OrSpecification<Promotion>(
                new DirectSpecification<Promotion>(
                    p => p.ValidSinceMinute <= nowMins && nowMins <= p.ValidToMinute),
                new DirectSpecification<Promotion>(
                    p => p.ValidSinceMinute <= tomorrowMins && tomorrowMins <= p.ValidToMinute));

            //promotion daytime rules
            if (isHoliday)
            {
                // On a calendar holiday, a promotion must also allow holidays. The weekday flag
                // below is required in every case.
                specification &= new DirectSpecification<Promotion>(p => p.Holiday);
            }

            // Requires the flag for today's local weekday. For example, on a Saturday only
            // promotions with Saturday set remain.
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    specification &= new DirectSpecification<Promotion>(p => p.Monday);
                    break;
                case DayOfWeek.Tuesday:
                    specification &= new DirectSpecification<Promotion>(p => p.Tuesday);
                    break;
                case DayOfWeek.Wednesday:
                    specification &= new DirectSpecification<Promotion>(p => p.Wednesday);
                    break;
                case DayOfWeek.Thursday:
                    specification &= new DirectSpecification<Promotion>(p => p.Thursday);
                    break;
                case DayOfWeek.Friday:
                    specification &= new DirectSpecification<Promotion>(p => p.Friday);
                    break;
                case DayOfWeek.Saturday:
                    specification &= new DirectSpecification<Promotion>(p => p.Saturday);
                    break;
                case DayOfWeek.Sunday:
                    specification &= new DirectSpecification<Promotion>(p => p.Sunday);
                    break;
            }

            return specification;
        }
    }
}
