/*
 * Maintains exchange options and their nested groups of article details through a data context
 * that hands out one view per entity type. Each public Add, Modify, Deactivate and Activate method
 * calls a matching New, Update, Disable or Enable method that only stages changes on the views,
 * then commits them with a single ApplyChanges. The staging methods are public as well, so a
 * caller can stage several changes and commit them together. Updates reconcile the stored groups
 * and details against the incoming DTO by Id. Reads build a filter specification from a FilterInfo
 * and an ordering from SortInfo field names.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Service.ExchangeOptionContext;

#endregion

namespace VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext
{
    /// <summary>
    /// Holds no state beyond the data context. Every operation reads or stages entities through the
    /// views that the context exposes.
    /// </summary>
    class ExchangeOptionService
    {
        #region Private Attrubutes

        /// <summary>
        /// This is the only state the service keeps. Each view property below requests its view
        /// from this context, and ApplyChanges on it commits whatever the views have staged.
        /// </summary>
        private readonly IDataContext context;

        #endregion

        #region Constructors

        public ExchangeOptionService(IDataContext context)
        {
            this.context = context;
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Asks the context for the view on every access. The service keeps no reference to a view
        /// between calls.
        /// </summary>
        private IDataView<ExchangeOption, Int32> ViewExchangeOptions
        {
            get { return this.context.GetView<ExchangeOption, Int32>(); }
        }

        private IDataView<ExchangeOptionGroup, Int32> ViewExchangeOptionGroups
        {
            get { return this.context.GetView<ExchangeOptionGroup, Int32>(); }
        }

        private IDataView<ExchangeOptionDetail, Int32> ViewExchangeOptionDetails
        {
            get { return this.context.GetView<ExchangeOptionDetail, Int32>(); }
        }

        #endregion

        #region Public Methods

        #region Add

        /// <summary>
        /// Stages the new option, then commits it. The returned entity already had
        /// GenerateNewIdentity called on it before it was staged.
        /// </summary>
        public ExchangeOption AddExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            ExchangeOption exchangeOptionAdded = this.NewExchangeOption(exchangeOptionInfo);

            this.context.ApplyChanges();

            return exchangeOptionAdded;
        }

        /// <summary>
        /// Trims and capitalises the caller's DTO in place, then builds a new entity graph from it.
        /// Name and Description must be non-null, and so must Groups and each group's Details,
        /// because all of them are dereferenced. Nothing is committed here.
        /// </summary>
        public ExchangeOption NewExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            TrimExchangeOption(exchangeOptionInfo);

            // A missing Price is stored as 0.0m. For example, a null Price becomes 0.0m and 12.5
            // stays 12.5.
            ExchangeOption exchangeOption = new ExchangeOption
            {
                Description = exchangeOptionInfo.Description,
                Name = exchangeOptionInfo.Name,
                Points = exchangeOptionInfo.Points,
                Price = !exchangeOptionInfo.Price.HasValue
                    ? 0.0m
                    : exchangeOptionInfo.Price.Value,
                Quantity = exchangeOptionInfo.Quantity,
                ValidSinceDate = exchangeOptionInfo.ValidSinceDate,
                ValidToDate = exchangeOptionInfo.ValidToDate,
                ReferredCode = exchangeOptionInfo.ReferredCode
            };

            // Child entities are built fresh from the DTO. Only Amount is copied for each group
            // and only ArticleId for each detail, so any Ids in the child DTOs are ignored.
            List<ExchangeOptionGroup> groups = new List<ExchangeOptionGroup>();
            foreach (var exchangeOptionGroupDto in exchangeOptionInfo.Groups)
            {
                var exchangeOptionGroup = new ExchangeOptionGroup
                {
                    Amount = exchangeOptionGroupDto.Amount,
                };

                var details = new List<ExchangeOptionDetail>();
                foreach (var exchangeOptionItemDto in exchangeOptionGroupDto.Details)
                {
                    var detail = new ExchangeOptionDetail
                    {
                        ArticleId = exchangeOptionItemDto.ArticleId
                    };

                    details.Add(detail);
                }
                exchangeOptionGroup.Details = details;

                groups.Add(exchangeOptionGroup);
            }
            exchangeOption.Groups = groups;

            // Runs before the option is handed to the view. The groups and details reach storage
            // only through the option's Groups property, never through their own views.
            exchangeOption.GenerateNewIdentity();

            this.ViewExchangeOptions.Add(exchangeOption);

            return exchangeOption;
        }

        #endregion

        #region Modify

        /// <summary>
        /// Stages the update, then commits it. Any business exception thrown while staging means
        /// ApplyChanges is never reached.
        /// </summary>
        public ExchangeOption ModifyExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            ExchangeOption exchangeOptionModified = this.UpdateExchangeOption(exchangeOptionInfo);

            this.context.ApplyChanges();

            return exchangeOptionModified;
        }

        /// <summary>
        /// Throws ExchangeOptionNotExists when Get finds no option with the DTO's Id. Scalar fields
        /// are copied by the adapter before the child collections are reconciled against the DTO.
        /// </summary>
        public ExchangeOption UpdateExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            ExchangeOption exchangeOption = this.GetExchangeOption(exchangeOptionInfo.Id);
            if (exchangeOption == null)
            {
                throw BusinessRulesCode.ExchangeOptionNotExists.NewBusinessException();
            }

            TrimExchangeOption(exchangeOptionInfo);

            ExchangeOptionAdapter.AdaptToExchangeOption(exchangeOptionInfo, exchangeOption);

            this.UpdateGroupsAndDetails(exchangeOption, exchangeOptionInfo);

            this.ViewExchangeOptions.Modify(exchangeOption);

            return exchangeOption;
        }

        #endregion

        #region Deactivate

        /// <summary>
        /// The result is true whenever the method returns, because DisableExchangeOption always
        /// sets DeactivatedDate. A rule that fails throws instead of returning false.
        /// </summary>
        public Boolean DeactivateExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            ExchangeOption exchangeOptionDeactivated = this.DisableExchangeOption(exchangeOptionInfo);

            this.context.ApplyChanges();

            return exchangeOptionDeactivated.DeactivatedDate.HasValue;
        }

        /// <summary>
        /// Three rules are checked in order. The option must exist, a deactivation date in the DTO
        /// requires a note, and the option must have been activated. The stored date is the current
        /// UTC time, not the DTO's DeactivatedDate. An option that is already deactivated is not
        /// rejected, so calling this again overwrites its note and date.
        /// </summary>
        public ExchangeOption DisableExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            ExchangeOption exchangeOption = this.GetExchangeOption(exchangeOptionInfo.Id);
            if (exchangeOption == null)
            {
                throw BusinessRulesCode.ExchangeOptionNotExists.NewBusinessException();
            }

            // The note is tested for null before TrimExchangeOption runs. A whitespace-only note
            // therefore passes this check and is stored as null after trimming.
            if (exchangeOptionInfo.DeactivatedDate != null && exchangeOptionInfo.DeactivateNote == null)
            {
                throw BusinessRulesCode.ExchangeOptionDeactivateNote.NewBusinessException();
            }

            if (!exchangeOption.ActivatedDate.HasValue)
            {
                throw BusinessRulesCode.ExchangeOptionCanNotDeactivate.NewBusinessException();
            }

            TrimExchangeOption(exchangeOptionInfo);

            exchangeOption.DeactivateNote = exchangeOptionInfo.DeactivateNote;
            exchangeOption.DeactivatedDate = DateTimeOffset.UtcNow;

            this.ViewExchangeOptions.Modify(exchangeOption);

            return exchangeOption;
        }

        /// <summary>
        /// Stages activation, then commits it. The result is true whenever the method returns,
        /// because EnableExchangeOption always sets ActivatedDate or throws.
        /// </summary>
        public Boolean ActivateExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            ExchangeOption exchangeOptionActivated = this.EnableExchangeOption(exchangeOptionInfo);

            this.context.ApplyChanges();

            return exchangeOptionActivated.ActivatedDate.HasValue;
        }

        /// <summary>
        /// The order of the checks decides which error is raised. A currently active option gives
        /// ExchangeOptionActivated. Any deactivated option gives ExchangeOptionCanNotActivate, so
        /// once an option is deactivated it cannot be activated again here.
        /// </summary>
        public ExchangeOption EnableExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            ExchangeOption exchangeOption = this.GetExchangeOption(exchangeOptionInfo.Id);
            if (exchangeOption == null)
            {
                throw BusinessRulesCode.ExchangeOptionNotExists.NewBusinessException();
            }

            if (exchangeOption.ActivatedDate != null && exchangeOption.DeactivatedDate == null)
            {
                throw BusinessRulesCode.ExchangeOptionActivated.NewBusinessException();
            }

            if (exchangeOption.DeactivatedDate != null)
            {
                throw BusinessRulesCode.ExchangeOptionCanNotActivate.NewBusinessException();
            }

            // Only the date part of ValidToDate is compared with the server's local date. An
            // option whose last valid day is today can still be activated; one that ended
            // yesterday throws ExchangeOptionExpired.
            if (exchangeOption.ValidToDate.Date < DateTime.Today)
            {
                throw BusinessRulesCode.ExchangeOptionExpired.NewBusinessException();
            }

            exchangeOption.ActivatedDate = DateTimeOffset.UtcNow;

            this.ViewExchangeOptions.Modify(exchangeOption);

            return exchangeOption;
        }

        /// <summary>
        /// Fetches only options whose Id is in the list and whose Points are positive, then walks
        /// the input ids one by one. Unknown ids and options with zero or negative points add
        /// nothing. A repeated id is counted each time it appears. For example, ids {3, 3, 5} where
        /// option 3 has 10 points and option 5 has 0 gives 20. An empty list gives 0.
        /// </summary>
        public Int32 SumPoints(ICollection<Int32> exchangeOptionIds)
        {
            Int32 totalSum = 0;

            var options = this.ViewExchangeOptions.Query(r => exchangeOptionIds.Contains(r.Id) && r.Points > 0)
                .Select(r => new { r.Id, r.Points });

            foreach (var id in exchangeOptionIds)
            {
                var option = options.FirstOrDefault(r => r.Id == id);
                if (option != null)
                {
                    totalSum += option.Points;
                }
            }

            return totalSum;
        }

        #endregion

        #region Exchange Option

        /// <summary>
        /// Returns null when no option has this Id; every caller in this class checks for that.
        /// </summary>
        public ExchangeOption GetExchangeOption(Int32 exchangeOptionId)
        {
            return this.ViewExchangeOptions.Get(exchangeOptionId);
        }

        /// <summary>
        /// Uses the same specification as QueryExchangeOption, so a count and a page built from the
        /// same FilterInfo agree.
        /// </summary>
        public Int32 CountExchangeOption(FilterInfo filterInfo)
        {
            return this.ViewExchangeOptions.Count(GetExchangeOptionSpecification(filterInfo));
        }

        /// <summary>
        /// Maps sort field names to key selectors, ignoring case, and keeps them in the order they
        /// were given. Unknown names are skipped. Two names differ from the property they sort by:
        /// "ActiveDate" sorts by ActivatedDate and "DisabledDate" by DeactivatedDate. An empty
        /// sortInfo passes an empty ordering array to the view.
        /// </summary>
        public IEnumerable<ExchangeOption> QueryExchangeOption(Int32 pageIndex, Int32 pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo)
        {
            List<IOrderByExpression<ExchangeOption>> orderByInfo = new List<IOrderByExpression<ExchangeOption>>();

            foreach (SortInfo ordering in sortInfo)
            {
                if (ordering.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderByInfo.Add(new OrderByExpression<ExchangeOption, String>(pt => pt.Name, ordering.Direction));
                }

                if (ordering.Field.Equals("Description", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderByInfo.Add(new OrderByExpression<ExchangeOption, String>(pt => pt.Description, ordering.Direction));
                }

                if (ordering.Field.Equals("ActiveDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderByInfo.Add(new OrderByExpression<ExchangeOption, DateTimeOffset?>(pt => pt.ActivatedDate, ordering.Direction));
                }

                if (ordering.Field.Equals("DisabledDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderByInfo.Add(new OrderByExpression<ExchangeOption, DateTimeOffset?>(pt => pt.DeactivatedDate, ordering.Direction));
                }

                if (ordering.Field.Equals("ValidSinceDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderByInfo.Add(new OrderByExpression<ExchangeOption, DateTimeOffset>(pt => pt.ValidSinceDate, ordering.Direction));
                }

                if (ordering.Field.Equals("ValidToDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderByInfo.Add(new OrderByExpression<ExchangeOption, DateTimeOffset>(pt => pt.ValidToDate, ordering.Direction));
                }

                if (ordering.Field.Equals("Id", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderByInfo.Add(new OrderByExpression<ExchangeOption, Int32>(pt => pt.Id, ordering.Direction));
                }

                if (ordering.Field.Equals("Points", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderByInfo.Add(new OrderByExpression<ExchangeOption, Int32>(pt => pt.Points, ordering.Direction));
                }
            }

            return this.ViewExchangeOptions.Query(pageIndex, pageSize, orderByInfo.ToArray(), GetExchangeOptionSpecification(filterInfo));
        }

        /// <summary>
        /// Changes the caller's DTO in place. A null or whitespace DeactivateNote becomes null;
        /// otherwise the note is trimmed and its first letter capitalised. Name and Description are
        /// always trimmed and capitalised, so neither may be null.
        /// </summary>
        private static void TrimExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            exchangeOptionInfo.DeactivateNote = String.IsNullOrWhiteSpace(exchangeOptionInfo.DeactivateNote) ? null : FirstToCapital(exchangeOptionInfo.DeactivateNote.Trim());
            exchangeOptionInfo.Description = FirstToCapital(exchangeOptionInfo.Description.Trim());
            exchangeOptionInfo.Name = FirstToCapital(exchangeOptionInfo.Name.Trim());
        }

        /// <summary>
        /// Upper-cases only the first character, using the invariant culture, and leaves the rest
        /// unchanged. For example, "gift Card" becomes "Gift Card". Null, empty or whitespace input
        /// is returned as it is.
        /// </summary>
        private static String FirstToCapital(String data)
        {
            if (String.IsNullOrWhiteSpace(data))
            {
                return data;
            }

            char[] c = data.ToCharArray();
            c[0] = Char.ToUpper(c[0], CultureInfo.InvariantCulture);

            return new String(c);
        }

        #endregion

        #endregion

        #region Private Methods

        #region Filter Spec

        /// <summary>
        /// Starts from a specification that matches everything, so a null filter, or a Spec name
        /// that none of the checks recognise, returns every option. Spec names are compared
        /// ignoring case. For the three date-based filters, Value must be a serialized TimeZoneInfo
        /// string, because it is passed to FromSerializedString.
        /// </summary>
        private static Specification<ExchangeOption> GetExchangeOptionSpecification(FilterInfo filterInfo)
        {
            Specification<ExchangeOption> specification = new TrueSpecification<ExchangeOption>();

            if (filterInfo != null)
            {
                if (filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                {
                    specification &= SpecExchangeOptionByFullSearch(filterInfo.Value);
                }

                if (filterInfo.Spec.Equals("Available", StringComparison.InvariantCultureIgnoreCase))
                {
                    TimeZoneInfo tzi = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    specification &= SpecExchangeOptionByAvailable(tzi);
                }

                if (filterInfo.Spec.Equals("AvailableActiveAndVigency", StringComparison.InvariantCultureIgnoreCase))
                {
                    TimeZoneInfo tzi = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    specification &= SpecExchangeOptionByAvailableActiveAndVigency(tzi);
                }

                if (filterInfo.Spec.Equals("Active", StringComparison.InvariantCultureIgnoreCase))
                {
                    TimeZoneInfo tzi = TimeZoneInfo.FromSerializedString(filterInfo.Value);
                    specification &= SpecExchangeOptionByActive(tzi);
                }
            }

            return specification;
        }

        /// <summary>
        /// Matches options whose Name or Description contains the value, ignoring case. If the
        /// value parses as an integer, it also matches by Id or Points. For example, "50" matches
        /// Id 50, 50 points, or a name containing "50".
        /// </summary>
        private static Specification<ExchangeOption> SpecExchangeOptionByFullSearch(String value)
        {
            Specification<ExchangeOption> specification = new DirectSpecification<ExchangeOption>(e => e.Name.ToLower().Contains(value.ToLower()));

            specification |= new DirectSpecification<ExchangeOption>(e => e.Description.ToLower().Contains(value.ToLower()));

            Int32 valueConverted;
            if (Int32.TryParse(value, out valueConverted))
            {
                specification |= new DirectSpecification<ExchangeOption>(e => e.Id.Equals(valueConverted));

                specification |= new DirectSpecification<ExchangeOption>(e => e.Points.Equals(valueConverted));
            }

            return specification;
        }

        /// <summary>
        /// nowDate is the current calendar date in the given time zone, taken as UTC plus that
        /// zone's current offset. The option must be activated and not deactivated, and nowDate
        /// must fall within the validity range, with both ends inclusive.
        /// </summary>
        private static Specification<ExchangeOption> SpecExchangeOptionByActive(TimeZoneInfo timeZone)
        {
            DateTime nowDate = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow)).Date;

            Specification<ExchangeOption> specification = new DirectSpecification<ExchangeOption>(p => p.ActivatedDate.HasValue && !p.DeactivatedDate.HasValue);

            specification &= new DirectSpecification<ExchangeOption>(p => p.ValidSinceDate <= nowDate && nowDate <= p.ValidToDate);

            return specification;
        }

        /// <summary>
        /// Same activation rule as the active filter, but with no lower bound. Options whose
        /// validity has not started yet are included, as long as their ValidToDate has not passed.
        /// </summary>
        private static Specification<ExchangeOption> SpecExchangeOptionByAvailable(TimeZoneInfo timeZone)
        {
            DateTime nowDate = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow)).Date;

            Specification<ExchangeOption> specification = new DirectSpecification<ExchangeOption>(p => p.ActivatedDate.HasValue && !p.DeactivatedDate.HasValue);

            specification &= new DirectSpecification<ExchangeOption>(p => nowDate <= p.ValidToDate);

            return specification;
        }

        /// <summary>
        /// Selects the same options as SpecExchangeOptionByActive. The two date bounds are simply
        /// combined as separate specifications.
        /// </summary>
        private static Specification<ExchangeOption> SpecExchangeOptionByAvailableActiveAndVigency(TimeZoneInfo timeZone)
        {
            DateTime nowDate = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow)).Date;

            Specification<ExchangeOption> specification = new DirectSpecification<ExchangeOption>(p => p.ActivatedDate.HasValue && !p.DeactivatedDate.HasValue);

            specification &= new DirectSpecification<ExchangeOption>(p => nowDate >= p.ValidSinceDate);

            specification &= new DirectSpecification<ExchangeOption>(p => nowDate <= p.ValidToDate);

            return specification;
        }

        #endregion

        /// <summary>
        /// A stored group whose Id is absent from the DTO is removed. A matching DTO group updates
        /// the stored one. A DTO group with Id 0 is added. A DTO group with a non-zero Id that
        /// matches no stored group is neither added nor updated.
        /// </summary>
        private void UpdateGroupsAndDetails(ExchangeOption exchangeOption, ExchangeOptionDto exchangeOptionInfo)
        {
            var groupsToRemove = new List<Int32>();

            foreach (var exchangeOptionGroup in exchangeOption.Groups)
            {
                var groupActual = exchangeOptionInfo.Groups.FirstOrDefault(g => g.Id == exchangeOptionGroup.Id);
                if (groupActual == null)
                {
                    groupsToRemove.Add(exchangeOptionGroup.Id);
                    continue;
                }

                this.UpdateExchangeOptionGroup(groupActual);
            }

            // Adapted lazily. Each new group gets its parent's Id before it is staged on the group
            // view.
            var groupsToAdd = exchangeOptionInfo.Groups
                .Where(g => g.Id == 0)
                .Select(g => ExchangeOptionAdapter.AdaptToExchangeOptionGroup(g));
            foreach (var group in groupsToAdd)
            {
                group.ExchangeOptionId = exchangeOption.Id;
                this.NewExchangeOptionGroup(group);
            }

            // Removals run only after the loop over exchangeOption.Groups has finished, so nothing
            // is removed from the view while that collection is being enumerated.
            foreach (var groupId in groupsToRemove)
            {
                this.RemoveExchangeOptionGroup(groupId);
            }
        }

        #region Groups

        private void NewExchangeOptionGroup(ExchangeOptionGroup group)
        {
            this.ViewExchangeOptionGroups.Add(group);
        }

        /// <summary>
        /// Applies the same reconcile-by-Id rules to a single group. The group is loaded by the
        /// DTO's Id, its Amount is copied, and its details are updated, added or removed. The group
        /// is then marked modified.
        /// </summary>
        private void UpdateExchangeOptionGroup(ExchangeOptionGroupDto actual)
        {
            var persisted = this.ViewExchangeOptionGroups.Get(actual.Id);
            persisted.Amount = actual.Amount;

            var detailsToRemove = new List<ExchangeOptionDetail>();

            foreach (var itemPersisted in persisted.Details)
            {
                var itemActual = actual.Details.FirstOrDefault(d => d.Id == itemPersisted.Id);
                if (itemActual == null)
                {
                    detailsToRemove.Add(itemPersisted);
                    continue;
                }

                this.UpdateExchangeOptionGroupDetail(itemActual);
            }

            // separar os que foram adicionados para adiconar
            var detailsToAdd = actual.Details
                    .Where(d => d.Id == 0)
                    .Select(d => ExchangeOptionAdapter.AdaptToExchangeOptionDetail(d));
            foreach (var detail in detailsToAdd)
            {
                detail.ExchangeOptionGroupId = persisted.Id;
                this.NewExchangeOptionGroupDetail(detail);
            }

            foreach (var detail in detailsToRemove)
            {
                this.RemoveExchangeOptionGroupDetail(detail.Id);
            }

            this.ViewExchangeOptionGroups.Modify(persisted);
        }

        /// <summary>
        /// Does nothing if the group no longer exists. Detail Ids are copied into a list first, and
        /// each detail is removed before the group itself.
        /// </summary>
        private void RemoveExchangeOptionGroup(Int32 exchangeOptionGroupId)
        {
            var exchangeOptionGroup = this.ViewExchangeOptionGroups.Get(exchangeOptionGroupId);
            if (exchangeOptionGroup == null)
            {
                return;
            }

            var detailIds = exchangeOptionGroup.Details
                .Select(detail => detail.Id)
                .ToList();

            foreach (var detailId in detailIds)
            {
                this.RemoveExchangeOptionGroupDetail(detailId);
            }

            this.ViewExchangeOptionGroups.Remove(exchangeOptionGroup);
        }
        #endregion

        #region Details

        private void NewExchangeOptionGroupDetail(ExchangeOptionDetail detail)
        {
            this.ViewExchangeOptionDetails.Add(detail);
        }

        /// <summary>
        /// Only ArticleId is copied from the DTO onto the stored detail.
        /// </summary>
        private void UpdateExchangeOptionGroupDetail(ExchangeOptionDetailDto actualDetail)
        {
            var persistedDetail = this.ViewExchangeOptionDetails.Get(actualDetail.Id);
            persistedDetail.ArticleId = actualDetail.ArticleId;
            this.ViewExchangeOptionDetails.Modify(persistedDetail);
        }

        /// <summary>
        /// Does nothing if the detail no longer exists, so a detail already removed by another path
        /// is skipped.
        /// </summary>
        private void RemoveExchangeOptionGroupDetail(Int32 exchangeOptionDetailId)
        {
            var exchangeOptionDetail = this.ViewExchangeOptionDetails.Get(exchangeOptionDetailId);
            if (exchangeOptionDetail == null)
            {
                return;
            }

            this.ViewExchangeOptionDetails.Remove(exchangeOptionDetail);
        }
        #endregion

        #endregion
    }
}
