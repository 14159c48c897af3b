/*
 * Manages loyalty exchange options, each with groups of article details, through one IDataContext.
 * It builds entities from DTOs, updates stored ones, and answers count, paged-list and point-sum
 * queries. Writes go through typed views taken from the shared context, but only AddExchangeOption
 * and ModifyExchangeOption call ApplyChanges, so NewExchangeOption and UpdateExchangeOption only
 * stage changes. An update reconciles the child collections: groups and details matched by Id are
 * updated, those with Id 0 are added, and stored ones missing from the DTO are removed, with
 * details going before their group. Queries pair specifications built from a FilterInfo with
 * orderings built from SortInfo field names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.Adapter;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Solution.LoyaltyApplication.Code;
using VallaLio.Solution.LoyaltyApplication.Service.ExchangeOptionContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.ExchangeOptionContext
{
    internal class ExchangeOptionService
    {
        /// <summary>
        /// Every operation shares this context and all three views come from it, so changes staged
        /// through any view belong to the same context that ApplyChanges is later called on.
        /// </summary>
        private readonly IDataContext context;

        /// <summary>
        /// The view is requested from the context on each access rather than cached in a field.
        /// </summary>
        private IDataView<ExchangeOption, int> ViewExchangeOptions
        {
            get { return context.GetView<ExchangeOption, int>(); }
        }

        private IDataView<ExchangeOptionGroup, int> ViewExchangeOptionGroups
        {
            get { return context.GetView<ExchangeOptionGroup, int>(); }
        }

        private IDataView<ExchangeOptionDetail, int> ViewExchangeOptionDetails
        {
            get { return context.GetView<ExchangeOptionDetail, int>(); }
        }
        
        public ExchangeOptionService(IDataContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Builds and stages the option through NewExchangeOption, then applies the pending changes
        /// on the context and returns the entity built there.
        /// </summary>
        public ExchangeOption AddExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            ExchangeOption exchangeOption = NewExchangeOption(exchangeOptionInfo);

            ViewExchangeOptions.Add(exchangeOption);

            context.ApplyChanges(false);

            return exchangeOption;
        }

        /// <summary>
        /// Copies the scalar fields, mapping a null Price to 0, and builds one new group per DTO
        /// group and one new detail per DTO detail, without setting their ids. Groups and each
        /// group's Details must be non-null, or the foreach throws. The option gets its identity
        /// from GenerateNewIdentity and is added to the view, but nothing is applied here.
        /// </summary>
        public ExchangeOption NewExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            var exchangeOption = new ExchangeOption
                                     {
                                         Description = exchangeOptionInfo.Description,
                                         Name = exchangeOptionInfo.Name,
                                         Points = exchangeOptionInfo.Points,
                                         Price = exchangeOptionInfo.Price == null ? 0 : exchangeOptionInfo.Price.Value,
                                         Quantity = exchangeOptionInfo.Quantity,
                                         ValidSinceDate = exchangeOptionInfo.ValidSinceDate,
                                         ValidToDate = exchangeOptionInfo.ValidToDate
                                     };

            // An empty Groups collection gives an option with an empty group list.
            var newGroups = new List<ExchangeOptionGroup>();

            foreach (var groupInfo in exchangeOptionInfo.Groups)
            {
                var exchangeOptionGroup = new ExchangeOptionGroup();
                
                var newDetails = new List<ExchangeOptionDetail>();
                
                foreach (var detailInfo in groupInfo.Details)
                {
                    var exchangeOptionDetail = new ExchangeOptionDetail
                    {
                        Amount = detailInfo.Amount,
                        ArticleId = detailInfo.ArticleId
                    };

                    newDetails.Add(exchangeOptionDetail);
                }

                exchangeOptionGroup.Details = newDetails;

                newGroups.Add(exchangeOptionGroup);
            }



            exchangeOption.Groups = newGroups;

            exchangeOption.GenerateNewIdentity();

            ViewExchangeOptions.Add(exchangeOption);

            return exchangeOption;
        }

        /// <summary>
        /// Validates the DTO and maps it onto the stored option through UpdateExchangeOption, marks
        /// the option modified, then applies pending changes, including the group and detail
        /// changes staged during the update.
        /// </summary>
        public ExchangeOption ModifyExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            ExchangeOption exchangeOption = UpdateExchangeOption(exchangeOptionInfo);

            ViewExchangeOptions.Modify(exchangeOption);

            context.ApplyChanges(false);

            return exchangeOption;
        }

        /// <summary>
        /// Loads the stored option by the DTO's Id and checks three rules in order before any field
        /// changes: the option must exist, a deactivation date needs a note, and a note is only
        /// accepted when the stored option already has an ActivatedDate.
        /// </summary>
        public ExchangeOption UpdateExchangeOption(ExchangeOptionDto exchangeOptionInfo)
        {
            var exchangeOption = GetExchangeOption(exchangeOptionInfo.Id);

            if (exchangeOption == null)
            {
                throw BusinessRulesCode.ExchangeOptionNotExists.NewBusinessException();
            }
            
            if (exchangeOptionInfo.DeactivatedDate.HasValue && exchangeOptionInfo.DeactivateNote == null)
            {
                throw BusinessRulesCode.ExchangeOptionDeactivateNote.NewBusinessException();    
            }

            // ActivatedDate is read from the stored entity before the DTO's ActivatedDate is
            // copied in, so activating and deactivating in the same call is refused.
            if (!exchangeOption.ActivatedDate.HasValue && exchangeOptionInfo.DeactivateNote != null)
            {
                throw BusinessRulesCode.ExchangeOptionCanNotDeactivate.NewBusinessException();    
            }

            ITypeAdapter adapter = TypeAdapterFactory.CreateTypeAdapter();
            // Saved before Adapt, which receives the DTO's DeactivatedDate and may overwrite the
            // stored one; the saved value is used again below.
            var deactivatedDate = exchangeOption.DeactivatedDate;

            // The source object holds only these ten members, so Id, Groups and MarketingDivisions
            // are not part of this mapping; groups and divisions are handled separately below.
            adapter.Adapt(new
            {
                exchangeOptionInfo.ActivatedDate,
                exchangeOptionInfo.DeactivateNote,
                exchangeOptionInfo.DeactivatedDate,
                exchangeOptionInfo.Description,
                exchangeOptionInfo.Name,
                exchangeOptionInfo.Points,
                exchangeOptionInfo.Price,
                exchangeOptionInfo.Quantity,
                exchangeOptionInfo.ValidSinceDate,
                exchangeOptionInfo.ValidToDate
            }, exchangeOption);

            UpdateGroupsAndDetails(exchangeOption, exchangeOptionInfo);

            // The collection the option currently holds is emptied before the property is pointed
            // at a new list adapted from the DTO's divisions.
            exchangeOption.MarketingDivisions.Clear();
            exchangeOption.MarketingDivisions = adapter.Adapt<List<GroupContext.GroupMarketingDivision>>(exchangeOptionInfo.MarketingDivisions);

            // When a note is present, an existing deactivation date is kept and only a first
            // deactivation is stamped with the current local time. A stored date stays unchanged
            // even if the DTO sends another one, while a stored null becomes now.
            if (exchangeOptionInfo.DeactivateNote != null)
            {
                exchangeOption.DeactivatedDate = deactivatedDate ?? new DateTimeOffset(DateTime.Now);
            }

            return exchangeOption;
        }

        /// <summary>
        /// Adds up the Points of the requested option ids; ids with no matching option, or whose
        /// option has zero or negative points, add nothing, and an empty collection gives 0.
        /// </summary>
        public int SumPoints(ICollection<int> forSum)
        {
            int total = 0;
            var options = ViewExchangeOptions.Query(o => forSum.Contains(o.Id) && o.Points > 0).Select(o => new { Id = o.Id, Points = o.Points });

            // Looping over the requested ids rather than over the results counts an id once per
            // occurrence. For ids 3, 3 and 5, where option 3 has 10 points and option 5 has 0, the
            // total is 20.
            foreach (var id in forSum)
            {
                var o = options.FirstOrDefault(n => n.Id.Equals(id));
                if (o != null)
                {
                    total += o.Points;
                }
            }
            return total;
        }

        /// <summary>
        /// Get the exchange option by id
        /// </summary>
        /// <param name="exchangeOptionId">Exchange option id to find</param>
        /// <returns>Exchange option</returns>
        public ExchangeOption GetExchangeOption(int exchangeOptionId)
        {
            return ViewExchangeOptions.Get(exchangeOptionId);
        }

        /// <summary>
        /// Count the lists of options
        /// </summary>
        /// <param name="filterInfo">Filter by any field</param>
        /// <returns>Total options</returns>
        public int CountExchangeOption(FilterInfo filterInfo)
        {
            // Uses the same specification as QueryExchangeOption, so the count covers the whole
            // filtered set before paging.
            return ViewExchangeOptions.Count(GetExchangeOptionSpecification(filterInfo));
        }

        /// <summary>
        /// List options 
        /// </summary>
        /// <param name="pageIndex">Page</param>
        /// <param name="pageSize">Quantity records per page</param>
        /// <param name="sortInfo">Sorting: Id, Name, Description, ActiveDate, DisabledDate, ValidSinceDate, ValidToDate, Points</param>
        /// <param name="filterInfo">Filter by FullSearch, Available</param>
        /// <returns>Exchange option list</returns>
        public IEnumerable<ExchangeOption> QueryExchangeOption(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo)
        {
            // Orderings are collected in sortInfo's order, and each entry's Field is compared
            // case-insensitively. ActiveDate selects ActivatedDate, DisabledDate selects
            // DeactivatedDate, and a field that matches no name adds nothing. An empty sortInfo
            // gives no ordering, and a null one throws in the foreach.
            var orderBy = new List<Seed.NLayer.Data.Ordering.IOrderByExpression<ExchangeOption>>();
            
            foreach (var i in sortInfo)
            {
            	//if name
                if (i.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderBy.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<ExchangeOption, string>(pt => pt.Name, i.Direction));
                }
                //if description
                if (i.Field.Equals("Description", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderBy.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<ExchangeOption, string>(pt => pt.Description, i.Direction));
                }
                //if activated date
                if (i.Field.Equals("ActiveDate", StringComparison.InvariantCultureIgnoreCase))
                {
                	orderBy.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<ExchangeOption, DateTimeOffset?>(pt => pt.ActivatedDate, i.Direction));
                }               
                //if disabled date
                if (i.Field.Equals("DisabledDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderBy.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<ExchangeOption, DateTimeOffset?>(pt => pt.DeactivatedDate, i.Direction));
                }
                //if valid since date
                if (i.Field.Equals("ValidSinceDate", StringComparison.InvariantCultureIgnoreCase))
                {
                	orderBy.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<ExchangeOption, DateTimeOffset>(pt => pt.ValidSinceDate, i.Direction));
                }
                //if valid to date
                if (i.Field.Equals("ValidToDate", StringComparison.InvariantCultureIgnoreCase))
                {
                	orderBy.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<ExchangeOption, DateTimeOffset>(pt => pt.ValidToDate, i.Direction));
                }
                //if id
                if (i.Field.Equals("Id", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderBy.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<ExchangeOption, int>(pt => pt.Id, i.Direction));
                }
                //if points
                if (i.Field.Equals("Points", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderBy.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<ExchangeOption, int>(pt => pt.Points, i.Direction));
                }

            }
            
            // Paging values are passed on unchanged, together with the ordering array and the
            // filter specification.
            return ViewExchangeOptions.Query(pageIndex, pageSize, orderBy.ToArray(), GetExchangeOptionSpecification(filterInfo));
        }

        private static Specification<ExchangeOption> GetExchangeOptionSpecification(FilterInfo filterInfo)
        {
            // Because this starts from a true specification, a null filter, or a Spec name that is
            // neither FullSearch nor Available, selects every option.
            Specification<ExchangeOption> spec = new TrueSpecification<ExchangeOption>();
            
            if (filterInfo != null)
            {
                // Spec is compared case-insensitively and must be non-null whenever filterInfo is
                // given.
                if (filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                {
                    spec &= SpecExchangeOptionByFullSearch(filterInfo.Value);
                }

                if (filterInfo.Spec.Equals("Available", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Value must hold a serialized TimeZoneInfo; FromSerializedString throws when
                    // it cannot be parsed.
                    var timeZone = TimeZoneInfo.FromSerializedString(filterInfo.Value);

                    spec &= SpecExchangeOptionByActive(timeZone);
                }

                
            }

            return spec;
        }

        private static Specification<ExchangeOption> SpecExchangeOptionByFullSearch(string value)
        {
            // Matches when Name or Description contains the value, with both sides lowercased so
            // the comparison ignores case.
            Specification<ExchangeOption> spec = new DirectSpecification<ExchangeOption>(e => e.Name.ToLower().Contains(value.ToLower()));

            spec |= new DirectSpecification<ExchangeOption>(e => e.Description.ToLower().Contains(value.ToLower()));

            var valueConverted = -1;

            // A numeric value also matches by Id or Points. Searching "25" finds options with 25
            // in the name or description, with Id 25, or with 25 points. Otherwise TryParse fails
            // and only the two text conditions remain.
            if (int.TryParse(value, out valueConverted))
            {
                spec |= new DirectSpecification<ExchangeOption>(e => e.Id.Equals(valueConverted));
                spec |= new DirectSpecification<ExchangeOption>(e => e.Points.Equals(valueConverted));
            }

            return spec;
        }

        private static Specification<ExchangeOption> SpecExchangeOptionByActive(TimeZoneInfo timeZone)
        {
            // The current local time in the given zone is UTC now plus that zone's offset at this
            // instant, then truncated to midnight. With an offset of -05:00 at 03:00 UTC, the
            // local time is 22:00 of the previous day, so the previous date is used.
            DateTime localDate = DateTime.UtcNow.Add(timeZone.GetUtcOffset(DateTime.UtcNow));
            
            DateTime nowDate = localDate.Date;
                       
            // Available means activated and not deactivated, and also inside the validity window
            // checked next.
            Specification<ExchangeOption> spec = new DirectSpecification<ExchangeOption>(p => p.ActivatedDate.HasValue && !p.DeactivatedDate.HasValue);

            // nowDate keeps DateTimeKind.Utc, so it converts to a DateTimeOffset at offset zero
            // for these inclusive bounds checks.
            spec &= new DirectSpecification<ExchangeOption>(p => p.ValidSinceDate <= nowDate && nowDate <= p.ValidToDate);

            return spec;
        }

        private void UpdateGroupsAndDetails(ExchangeOption exchangeOption, ExchangeOptionDto exchangeOptionInfo)
        {
            var removeGroupsIds = new List<int>();

            foreach (var exchangeOptionGroup in exchangeOption.Groups)
            {
                // Each stored group is matched to a DTO group by Id. A stored group with no DTO
                // counterpart is only recorded here and is removed after the new groups are added.
                var groupInfo = exchangeOptionInfo.Groups.FirstOrDefault(g => g.Id == exchangeOptionGroup.Id);

                if (groupInfo == null)
                {
                    removeGroupsIds.Add(exchangeOptionGroup.Id);

                    continue;
                }

                // Only the DTO group is passed on; UpdateExchangeOptionGroup reloads the entity
                // from the view by its id.
                UpdateExchangeOptionGroup(groupInfo);
            }

            var adapter = TypeAdapterFactory.CreateTypeAdapter();

            // DTO groups with Id 0 are new: each is adapted to an entity, linked to this option
            // through ExchangeOptionId and added. A DTO group whose nonzero Id matches no stored
            // group passes through both loops and is ignored.
            foreach (var exchangeOptionGroup in exchangeOptionInfo.Groups.Where(g => g.Id == 0).Select(g => adapter.Adapt<ExchangeOptionGroup>(g)))
            {
                exchangeOptionGroup.ExchangeOptionId = exchangeOption.Id;

                NewExchangeOptionGroup(exchangeOptionGroup);
            }

            foreach (var id in removeGroupsIds)
            {
                RemoveExchangeOptionGroup(id);
            }
        }

        private void NewExchangeOptionGroup(ExchangeOptionGroup group)
        {
            ViewExchangeOptionGroups.Add(group);
        }

        /// <summary>
        /// Reloads the group by the DTO's Id; if the view cannot find it, the Details access
        /// throws. Its details are reconciled like groups: those matched by Id are updated, those
        /// with Id 0 are adapted and added with ExchangeOptionGroupId set, and unmatched ones are
        /// removed last, before the group itself is marked modified.
        /// </summary>
        private void UpdateExchangeOptionGroup(ExchangeOptionGroupDto actual)
        {
            var exchangeOptionGroup = ViewExchangeOptionGroups.Get(actual.Id);

            var detailsToRemove = new List<ExchangeOptionDetail>();

            foreach (var exchangeOptionDetail in exchangeOptionGroup.Details)
            {
                var detailInfo = actual.Details.FirstOrDefault(d => d.Id == exchangeOptionDetail.Id);

                if (detailInfo == null)
                {
                    detailsToRemove.Add(exchangeOptionDetail);

                    continue;
                }

                UpdateExchangeOptionGroupDetail(detailInfo);
            }

            var adapter = TypeAdapterFactory.CreateTypeAdapter();

            foreach (var exchangeOptionDetail in actual.Details.Where(g => g.Id == 0).Select(d => adapter.Adapt<ExchangeOptionDetail>(d)))
            {
                exchangeOptionDetail.ExchangeOptionGroupId = exchangeOptionGroup.Id;

                NewExchangeOptionGroupDetail(exchangeOptionDetail);
            }

            foreach (var detail in detailsToRemove)
            {
				RemoveExchangeOptionGroupDetail(detail.Id);
            }

            ViewExchangeOptionGroups.Modify(exchangeOptionGroup);
        }

        /// <summary>
        /// A group the view cannot find is a no-op. Detail ids are copied with ToList before any
        /// removal, so Details is not enumerated while its entries are removed, and details go
        /// before their parent group.
        /// </summary>
        private void RemoveExchangeOptionGroup(int exchangeOptionGroupId)
        {
            var group = ViewExchangeOptionGroups.Get(exchangeOptionGroupId);

            if (group == null)
            {
                return;
            }

            var details = group.Details.Select(detailDto => detailDto.Id).ToList();

            foreach (var exchangeOptionDetailId in details)
            {
                RemoveExchangeOptionGroupDetail(exchangeOptionDetailId);
            }

            ViewExchangeOptionGroups.Remove(group);
        }

        private void NewExchangeOptionGroupDetail(ExchangeOptionDetail detail)
        {
            ViewExchangeOptionDetails.Add(detail);
        }

        /// <summary>
        /// Only Amount and ArticleId are copied. The view must find the detail, or the first
        /// assignment throws.
        /// </summary>
        private void UpdateExchangeOptionGroupDetail(ExchangeOptionDetailDto actualDetail)
        {
            var detail = ViewExchangeOptionDetails.Get(actualDetail.Id);

            detail.Amount = actualDetail.Amount;
            detail.ArticleId = actualDetail.ArticleId;

            ViewExchangeOptionDetails.Modify(detail);
        }

        /// <summary>
        /// An id the view does not find is ignored, so removing a detail that is already gone does
        /// nothing.
        /// </summary>
        private void RemoveExchangeOptionGroupDetail(int exchangeOptionDetailId)
        {
            var detail = ViewExchangeOptionDetails.Get(exchangeOptionDetailId);

            if (detail == null)
            {
                return;
            }

            ViewExchangeOptionDetails.Remove(detail);
        }
    }
}
