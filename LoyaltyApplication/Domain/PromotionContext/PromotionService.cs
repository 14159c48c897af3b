/*
 * Manages loyalty promotions and their nested groups and detail lines over one shared
 * IDataContext, with create, update, lookup, paged query and count operations. Creation copies a
 * PromotionDto into a new Promotion tree and registers it on the promotion view. Updating loads
 * the existing promotion, checks the deactivation rules, copies fields through a type adapter and
 * then reconciles groups and details by Id: matching ones are updated, Id 0 ones are added and
 * absent ones are removed. NewPromotion and UpdatePromotion only register changes on the views,
 * while AddPromotion and ModifyPromotion call ApplyChanges on the context right after them.
 * Queries and counts share one specification builder, so full-text, availability and
 * current-activity filters apply the same way to a page and to its total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.Adapter;
using VallaLio.Solution.LoyaltyApplication.Service.PromotionContext;
using VallaLio.Solution.LoyaltyApplication.Code;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Solution.LoyaltyApplication.Domain.CalendarContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.PromotionContext
{
    class PromotionService
    {
        #region Constructor
        public PromotionService(IDataContext context)
        {
            this.context = context;
        }
        #endregion Constructor


        #region Private properties
        /// <summary>
        /// This single context is used by all three views and by the CalendarService created for
        /// the Active filter. Each view property asks the context for a typed view on every access
        /// instead of caching one.
        /// </summary>
        private readonly IDataContext context;
        IDataView<Promotion, int> ViewPromotions
        {
            get
            {
                return context.GetView<Promotion, int>();
            }
        }
        IDataView<PromotionGroup, int> ViewPromotionGroups
        {
            get
            {
                return context.GetView<PromotionGroup, int>();
            }
        }
        IDataView<PromotionDetail, int> ViewPromotionDetails
        {
            get
            {
                return context.GetView<PromotionDetail, int>();
            }
        }
        #endregion Private properties


        #region Promotion services

        /// <summary>
        /// Add new promotion
        /// </summary>
        /// <param name="promotionInfo"></param>
        /// <returns></returns>
        public Promotion AddPromotion(PromotionDto promotionInfo)
        {
            // Calling NewPromotion alone leaves the new promotion registered but not applied. This
            // wrapper applies the context's changes immediately afterwards and returns the same
            // instance.
            Promotion promotion = this.NewPromotion(promotionInfo);
            this.context.ApplyChanges();
            return promotion;
        }
        /// <summary>
        /// New promotion
        /// </summary>
        /// <param name="promotionInfo"></param>
        /// <returns></returns>
        public Promotion NewPromotion(PromotionDto promotionInfo)
        {
            // Builds the whole promotion tree from the DTO: first the scalar fields, then one
            // PromotionGroup per group DTO, each holding one PromotionDetail per detail DTO.
            // Children are attached only through the Groups and Details collections, not added to
            // their own views. No Ids are copied from the DTOs at any level.
            Promotion promotion = new Promotion();
            //--------------------------------------------
            promotion.Description = promotionInfo.Description;
            promotion.Friday = promotionInfo.Friday;
            promotion.Holiday = promotionInfo.Holiday;
            promotion.MandatoryForAll = promotionInfo.MandatoryForAll;
            promotion.Monday = promotionInfo.Monday;
            promotion.OnlyLoyal = promotionInfo.OnlyLoyal;
            promotion.Name = promotionInfo.Name;
            promotion.Points = promotionInfo.Points;
            promotion.Price = promotionInfo.Price;
            promotion.Quantity = promotionInfo.Quantity;
            promotion.Saturday = promotionInfo.Saturday;
            promotion.Sunday = promotionInfo.Sunday;
            promotion.Thursday = promotionInfo.Thursday;
            promotion.Tuesday = promotionInfo.Tuesday;
            // Validity dates keep only their date part. For example, a ValidSinceDate carrying
            // 15:40 is stored as midnight of the same day, and the time of day is carried by the
            // separate minute fields.
            promotion.ValidSinceDate = promotionInfo.ValidSinceDate.Date;
            promotion.ValidSinceMinute = promotionInfo.ValidSinceMinute;
            promotion.ValidToDate = promotionInfo.ValidToDate.Date;
            promotion.ValidToMinute = promotionInfo.ValidToMinute;
            promotion.Wednesday = promotionInfo.Wednesday;
            //--------------------------------------------
            List<PromotionGroup> groups = new List<PromotionGroup>();
            PromotionGroup group;
            List<PromotionDetail> details;
            PromotionDetail detail;
            foreach (PromotionGroupDto groupDto in promotionInfo.Groups)
            {
                group = new PromotionGroup();
                details = new List<PromotionDetail>();
                foreach (PromotionDetailDto detailDto in groupDto.Details)
                {
                    detail = new PromotionDetail();
                    detail.Amount = detailDto.Amount;
                    detail.ArticleId = detailDto.ArticleId;
                    details.Add(detail);
                }
                group.UnitPrice = groupDto.UnitPrice;
                group.Details = details;
                groups.Add(group);
            }
            promotion.Groups = groups;
            // ---------------------------------------------
            promotion.GenerateNewIdentity();
            ViewPromotions.Add(promotion);
            return promotion;
        }

        /// <summary>
        /// Modify a promotion
        /// </summary>
        /// <param name="promotionInfo"></param>
        /// <returns></returns>
        public Promotion ModifyPromotion(PromotionDto promotionInfo)
        {
            // Same pattern as AddPromotion: UpdatePromotion only registers the modification, and
            // this wrapper applies the context's changes afterwards.
            Promotion promotion = this.UpdatePromotion(promotionInfo);
            this.context.ApplyChanges();
            return promotion;
        }
        /// <summary>
        /// Update a promotion
        /// </summary>
        /// <param name="promotionInfo"></param>
        /// <returns></returns>
        public Promotion UpdatePromotion(PromotionDto promotionInfo)
        {
            //- Obtener Promoción ---------------------------------
            Promotion promotion = this.GetPromotion(promotionInfo.Id);
            // GetPromotion returns null for an unknown Id, and that becomes a business exception
            // here before any field is touched.
            if (promotion == null)
                throw BusinessRulesCode.PromotionNotExists.NewBusinessException();

            // Validar Desactivar ---------------------------------
            if(promotionInfo.DeactivatedDate != null && promotionInfo.DeactivateNote == null)
                throw BusinessRulesCode.PromotionDeactivateNote.NewBusinessException();
            // The check above rejects a DeactivatedDate sent without a DeactivateNote. This check
            // stops a promotion that was never activated from receiving a deactivation note.
            if (promotion.ActivatedDate == null && promotionInfo.DeactivateNote != null)
                throw BusinessRulesCode.PromotionCanNotDeactivate.NewBusinessException();

            //- Actualizar Promoción ---------------------------------
            ITypeAdapter adapter;
            
            // The adapter copies the anonymous object's properties onto the loaded promotion. As
            // in NewPromotion, the two validity dates pass through .Date, so their time part is
            // dropped.
            adapter = TypeAdapterFactory.CreateTypeAdapter();
            // The stored date is saved here because the adapter overwrites DeactivatedDate with
            // the DTO's value. The saved value is restored below when a note is present.
            var deactivatedDate = promotion.DeactivatedDate;
            adapter.Adapt<Promotion>(
                new
                {
                    promotionInfo.ActivatedDate,
                    promotionInfo.ApplyFranchises,
                    promotionInfo.DeactivateNote,
                    promotionInfo.DeactivatedDate,
                    promotionInfo.Description,
                    promotionInfo.Friday,
                    promotionInfo.Holiday,
                    promotionInfo.MandatoryForAll,
                    promotionInfo.Monday,
                    promotionInfo.Name,
                    promotionInfo.OnlyLoyal,
                    promotionInfo.Points,
                    promotionInfo.Price,
                    promotionInfo.Quantity,
                    promotionInfo.Saturday,
                    promotionInfo.Sunday,
                    promotionInfo.Thursday,
                    promotionInfo.Tuesday,
                    ValidSinceDate = promotionInfo.ValidSinceDate.Date,
                    promotionInfo.ValidSinceMinute,
                    ValidToDate = promotionInfo.ValidToDate.Date,
                    promotionInfo.ValidToMinute,
                    promotionInfo.Wednesday,
                }, promotion);

            // Groups and details are reconciled against the DTO after the scalar copy; see
            // UpdateGroupsAndDetails for the add, update and remove rules.
            this.UpdateGroupsAndDetails(promotion, promotionInfo);

            // Marketing divisions are replaced wholesale: the existing collection is cleared, then
            // a list newly adapted from the DTO is assigned.
            promotion.MarketingDivisions.Clear();
            promotion.MarketingDivisions = adapter.Adapt<List<VallaLio.Solution.LoyaltyApplication.Domain.GroupContext.GroupMarketingDivision>>
                (promotionInfo.MarketingDivisions);

            // When a note is present, the deactivation date does not come from the DTO. An already
            // deactivated promotion keeps its earlier date, and one without a date gets the
            // current local time. Without a note, the DeactivatedDate copied by the adapter stays.
            if (promotionInfo.DeactivateNote != null)
                promotion.DeactivatedDate = deactivatedDate ?? new DateTimeOffset(DateTime.Now);

            // Only the modification is registered here; ApplyChanges is left to ModifyPromotion or
            // to the caller.
            ViewPromotions.Modify(promotion);
            return promotion;
        }
        /// <summary>
        /// Get promotion
        /// </summary>
        /// <param name="promotionId"></param>
        /// <returns>Return null if not exists promotion</returns>
        public Promotion GetPromotion(int promotionId)
        {
            return this.ViewPromotions.Get(promotionId);
        }
        /// <summary>
        /// Query promotion
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sortInfo"></param>
        /// <param name="filterInfo"></param>
        /// <returns></returns>
        public IEnumerable<Promotion> QueryPromotion(
            int pageIndex,
            int pageSize,
            ICollection<SortInfo> sortInfo,
            FilterInfo filterInfo)
        {
            // Sort
            List<IOrderByExpression<Promotion>> orderByCollection = new List<IOrderByExpression<Promotion>>();
            // Each sort entry is matched case-insensitively against a fixed set of field names and
            // added in input order. Unknown names are skipped silently. The external names
            // ActiveDate and DisabledDate map to ActivatedDate and DeactivatedDate.
            foreach (SortInfo sort in sortInfo)
            {
                if (sort.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                    orderByCollection.Add(new OrderByExpression<Promotion, string>(pt => pt.Name, sort.Direction));
                if (sort.Field.Equals("Description", StringComparison.InvariantCultureIgnoreCase))
                    orderByCollection.Add(new OrderByExpression<Promotion, string>(pt => pt.Description, sort.Direction));
                if (sort.Field.Equals("ActiveDate", StringComparison.InvariantCultureIgnoreCase))
                    orderByCollection.Add(new OrderByExpression<Promotion, DateTimeOffset?>(pt => pt.ActivatedDate, sort.Direction));
                if (sort.Field.Equals("DisabledDate", StringComparison.InvariantCultureIgnoreCase))
                    orderByCollection.Add(new OrderByExpression<Promotion, DateTimeOffset?>(pt => pt.DeactivatedDate, sort.Direction));
                if (sort.Field.Equals("OnlyLoyal", StringComparison.InvariantCultureIgnoreCase))
                    orderByCollection.Add(new OrderByExpression<Promotion, bool>(pt => pt.OnlyLoyal, sort.Direction));
                if (sort.Field.Equals("ValidSinceDate", StringComparison.InvariantCultureIgnoreCase))
                    orderByCollection.Add(new OrderByExpression<Promotion, DateTimeOffset>(pt => pt.ValidSinceDate, sort.Direction));
                if (sort.Field.Equals("ValidToDate", StringComparison.InvariantCultureIgnoreCase))
                    orderByCollection.Add(new OrderByExpression<Promotion, DateTimeOffset>(pt => pt.ValidToDate, sort.Direction));
                if (sort.Field.Equals("Id", StringComparison.InvariantCultureIgnoreCase))
                    orderByCollection.Add(new OrderByExpression<Promotion, int>(pt => pt.Id, sort.Direction));
            }
            // The same filter specification is built here and in CountPromotion, so a page and its
            // reported total come from the same filter.
            return this.ViewPromotions.Query(pageIndex, pageSize, orderByCollection.ToArray(),GetPromotionSpecification(filterInfo, context));
        }
        /// <summary>
        /// Get total records of the query
        /// </summary>
        /// <param name="filterInfo"></param>
        /// <returns></returns>
        public int CountPromotion(FilterInfo filterInfo)
        {
            return this.ViewPromotions.Count(GetPromotionSpecification(filterInfo, context));
        }
        #endregion Promotion services

        #region PromotionGroup services
        /// <summary>
        /// Get total records of the query
        /// </summary>
        /// <param name="promotionId"></param>
        /// <returns></returns>
        public int CountPromotionGroup(int promotionId)
        {
            // Counts groups by their PromotionId foreign key directly on the group view, without
            // loading the promotion.
            return this.ViewPromotionGroups.Count(g => g.PromotionId.Equals(promotionId));
        }
        #endregion PromotionGroup services

        #region PromotionDetail services
        /// <summary>
        /// Get total records of the query
        /// </summary>
        /// <param name="promotionGroupId"></param>
        /// <returns></returns>
        public int CountPromotionDetail(int promotionGroupId)
        {
            // Counts details by their PromotionGroupId foreign key directly on the detail view,
            // without loading the group.
            return this.ViewPromotionDetails.Count(d => d.PromotionGroupId.Equals(promotionGroupId));
        }
        #endregion PromotionDetail services

        #region Specification
        static Specification<Promotion> GetPromotionSpecification(FilterInfo filterInfo, IDataContext context)
        {
            // Starts from a specification that matches everything, so a null filter or an
            // unrecognised Spec name returns all promotions. For the Active and Available filters,
            // Value must be a serialized TimeZoneInfo string, which is parsed to find the caller's
            // local date.
            Specification<Promotion> spec = new TrueSpecification<Promotion>();
            if (filterInfo != null)
            {
                if (filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                    spec &= SpecPromotionByFullSearch(filterInfo.Value);
                if (filterInfo.Spec.Equals("Active", StringComparison.InvariantCultureIgnoreCase))
                {
                    // FromSerializedString throws on text that is not a serialized time zone, and
                    // the exception propagates out of QueryPromotion or CountPromotion.
                    TimeZoneInfo timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    spec &= SpecPromotionByActive(context, timeZone);
                }
                if (filterInfo.Spec.Equals("Available", StringComparison.InvariantCultureIgnoreCase))
                {
                    TimeZoneInfo timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    spec &= SpecPromotionByAvailable(timeZone);
                }
            }
            return spec;
        }
        /// <summary>
        /// Search promotion by full search
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static Specification<Promotion> SpecPromotionByFullSearch(string value)
        {
            Specification<Promotion> spec;

            // Name and Description are lowered on both sides to give a case-insensitive contains,
            // and the two conditions are OR-ed.
            spec = new DirectSpecification<Promotion>(e => e.Name.ToLower().Contains(value.ToLower()));
            spec |= new DirectSpecification<Promotion>(e => e.Description.ToLower().Contains(value.ToLower()));

            // Si value es int
            int valueConverted;
            // Numeric search text also matches by Id. For example, "42" finds promotion 42 as well
            // as any promotion whose name or description contains "42".
            if (Int32.TryParse(value, out valueConverted))
                spec |= new DirectSpecification<Promotion>(e => e.Id.Equals(valueConverted));

            return spec;
        }
        static Specification<Promotion> SpecPromotionByAvailable(TimeZoneInfo timeZone)
        {
            // Local time is UtcNow plus the zone's current offset. For example, at 03:00 UTC in a
            // zone at UTC-5, now is 22:00 on the previous day, so nowDate is yesterday's date.
            DateTime now = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow));
            DateTime nowDate = now.Date;

            // A promotion is available when it is activated, not deactivated, and today falls
            // inside its inclusive date range. Unlike Active, this filter ignores minutes,
            // weekdays and holidays.
            Specification<Promotion> spec = new DirectSpecification<Promotion>(
                p => p.ActivatedDate.HasValue && !p.DeactivatedDate.HasValue);
            spec &= new DirectSpecification<Promotion>(p => p.ValidSinceDate <= nowDate && nowDate <= p.ValidToDate);

            return spec;
        }
        static Specification<Promotion> SpecPromotionByActive(IDataContext context, TimeZoneInfo timeZone)
        {
            DateTime now = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow));
            DateTime nowDate = now.Date;
            // Minutes since local midnight; for example, 14:30 gives 14 × 60 + 30 = 870.
            int nowMins = (now.Minute + (now.Hour * 60));
            // The same moment counted from the previous day's midnight, e.g. 870 + 1440 = 2310. A
            // window whose ValidToMinute runs past 1440 therefore still matches after midnight: a
            // window from 1320 (22:00) to 1560 matches at 01:00 because 60 + 1440 = 1500 falls
            // inside it.
            int tomorrowMins = (24 * 60) + nowMins;

            // The calendar is queried for today's local date. Any entry whose type equals the
            // holiday code, compared case-insensitively, makes today a holiday.
            CalendarService holidayService = new CalendarService(context);
            bool isHolidayDate = holidayService.QueryCalendar(nowDate)
                .Any(r => r.CalendarDateType.Equals(CodeConst.CalendarDateType.Holiday.Code, StringComparison.InvariantCultureIgnoreCase));
            
            DayOfWeek nowDay = nowDate.DayOfWeek;

            Specification<Promotion> spec = new DirectSpecification<Promotion>(
                p => p.ActivatedDate.HasValue && !p.DeactivatedDate.HasValue);
            spec &= new DirectSpecification<Promotion>(p => p.ValidSinceDate <= nowDate && nowDate <= p.ValidToDate);
            // Either minute window may match, and both bounds are inclusive.
            spec &= new OrSpecification<Promotion>(
                new DirectSpecification<Promotion>(p => p.ValidSinceMinute <= nowMins && nowMins <= p.ValidToMinute),
                new DirectSpecification<Promotion>(p => p.ValidSinceMinute <= tomorrowMins && tomorrowMins <= p.ValidToMinute));

            // On a holiday a promotion must also have Holiday set. On any other day the Holiday
            // flag is not checked.
            if (isHolidayDate)
                spec &= new DirectSpecification<Promotion>(p => p.Holiday);

            // Each of the seven weekdays adds its matching day flag, so the result is narrowed to
            // promotions enabled for today's local weekday.
            switch (nowDay)
            {
                case DayOfWeek.Friday:
                    spec &= new DirectSpecification<Promotion>(p => p.Friday);
                    break;
                case DayOfWeek.Monday:
                    spec &= new DirectSpecification<Promotion>(p => p.Monday);
                    break;
                case DayOfWeek.Thursday:
                    spec &= new DirectSpecification<Promotion>(p => p.Thursday);
                    break;
                case DayOfWeek.Wednesday:
                    spec &= new DirectSpecification<Promotion>(p => p.Wednesday);
                    break;
                case DayOfWeek.Tuesday:
                    spec &= new DirectSpecification<Promotion>(p => p.Tuesday);
                    break;
                case DayOfWeek.Saturday:
                    spec &= new DirectSpecification<Promotion>(p => p.Saturday);
                    break;
                case DayOfWeek.Sunday:
                    spec &= new DirectSpecification<Promotion>(p => p.Sunday);
                    break;
            }

            return spec;
        }
        #endregion Specification



        #region Private Methods

        /// <summary>
        /// Reconciles the loaded promotion's groups with the DTO by Id. Matching groups are updated
        /// together with their details, and DTO groups with Id 0 are adapted and registered as new
        /// with PromotionId set. Existing groups absent from the DTO are removed together with
        /// their details. A DTO group with a nonzero Id that matches no existing group is neither
        /// added nor updated.
        /// </summary>
        void UpdateGroupsAndDetails(Promotion promotion, PromotionDto promotionInfo)
        {
            // Eliminar grupos y detalles
            List<int> removeGroups = new List<int>();
            PromotionGroupDto groupDto;
            foreach (PromotionGroup group in promotion.Groups)
            {
                groupDto = promotionInfo.Groups.FirstOrDefault(g => g.Id.Equals(group.Id));
                if (groupDto == null)
                {
                    // Remove
                    removeGroups.Add(group.Id);
                }
                else 
                {
                    // Update
                    UpdatePromotionGroup(groupDto);
                }
            }
            // Add
            ITypeAdapter adapter;
            adapter = TypeAdapterFactory.CreateTypeAdapter();

            // New groups are registered directly on the group view with PromotionId set, not added
            // to promotion.Groups.
            foreach (PromotionGroup groupNew in promotionInfo.Groups.Where(g => g.Id == 0).Select(g => adapter.Adapt<PromotionGroup>(g)))
            {
                groupNew.PromotionId = promotion.Id;
                NewPromotionGroup(groupNew);
            }

            // Remove grupos que ya no vienen.
            foreach (int promotionGroupId in removeGroups)
            {
                // Removals run only after the enumeration of promotion.Groups has finished, using
                // the Ids gathered in the first loop.
                RemovePromotionGroup(promotionGroupId);
            }
        }
        void NewPromotionGroup(PromotionGroup group)
        {
            this.ViewPromotionGroups.Add(group);
        }
        /// <summary>
        /// Applies the same Id-based reconciliation one level down, to the details of the group
        /// loaded by the DTO's Id. It then copies UnitPrice and registers the group as modified.
        /// </summary>
        void UpdatePromotionGroup(PromotionGroupDto actual)
        {
            // Actualizar grupo ------------------
            PromotionGroup group = this.ViewPromotionGroups.Get(actual.Id);
            List<PromotionDetail> removeDetails = new List<PromotionDetail>();
            PromotionDetailDto detailDto;
            foreach (PromotionDetail detail in group.Details)
            {
                detailDto = actual.Details.FirstOrDefault(d => d.Id.Equals(detail.Id));
                if (detailDto == null)
                {
                    // Remove
                    removeDetails.Add(detail);
                }
                else
                {
                    // Update
                    UpdatePromotionGroupDetail(detailDto);
                }
            }
            // Add
            ITypeAdapter adapter;
            adapter = TypeAdapterFactory.CreateTypeAdapter();

            // Only DTO details with Id 0 count as new. Each one gets the group's Id as
            // PromotionGroupId before it is registered.
            foreach (PromotionDetail detailNew in actual.Details.Where(d => d.Id == 0).Select(d => adapter.Adapt<PromotionDetail>(d)))
            {
                detailNew.PromotionGroupId = group.Id;
                NewPromotionGroupDetail(detailNew);
            }

            // Remove detalles que ya no vienen.
            foreach (PromotionDetail actualDetail in removeDetails)
            {
                // Details are removed only after the enumeration of group.Details has finished,
                // mirroring the group-level order.
                RemovePromotionGroupDetail(actualDetail.Id);
            }

            // UnitPrice is copied only after the details are reconciled, and Modify is the last
            // step.
            group.UnitPrice = actual.UnitPrice;
            this.ViewPromotionGroups.Modify(group);
        }
        /// <summary>
        /// An unknown Id returns quietly. Detail Ids are first copied into a list, then each detail
        /// is removed before the group itself.
        /// </summary>
        void RemovePromotionGroup(int promotionGroupId)
        {
            PromotionGroup group = this.ViewPromotionGroups.Get(promotionGroupId);
            if (group == null) return;

            // Eliminar detalles
            List<int> details = group.Details.Select(detailDto => detailDto.Id).ToList();
            foreach (int id in details)
            {
                RemovePromotionGroupDetail(id);
            }
            // Eliminar grupo
            this.ViewPromotionGroups.Remove(group);
        }

        void NewPromotionGroupDetail(PromotionDetail detail)
        {
            this.ViewPromotionDetails.Add(detail);
        }
        /// <summary>
        /// Only Amount and ArticleId are copied; the detail's PromotionGroupId is left unchanged.
        /// </summary>
        void UpdatePromotionGroupDetail(PromotionDetailDto actualDetail)
        {
            PromotionDetail detail = this.ViewPromotionDetails.Get(actualDetail.Id);
            detail.Amount = actualDetail.Amount;
            detail.ArticleId = actualDetail.ArticleId;
            this.ViewPromotionDetails.Modify(detail);
        }
        /// <summary>
        /// A missing Id is ignored instead of raising an error, so this is a no-op for details that
        /// cannot be found.
        /// </summary>
        void RemovePromotionGroupDetail(int promotionDetailId)
        {
            PromotionDetail detail = this.ViewPromotionDetails.Get(promotionDetailId);
            if (detail == null) return;

            this.ViewPromotionDetails.Remove(detail);
        }
        #endregion Private Methods
    }
}
