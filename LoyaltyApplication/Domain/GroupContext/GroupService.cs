/*
 * Manages group staff over one IDataContext: it creates records with a linked user account,
 * modifies them, looks them up, pages and counts them, and lists marketing divisions. Creating and
 * modifying both work through a StaffService built on the same context and through the user
 * management service the caller passes in, then commit with context.ApplyChanges. The paged query
 * and the count share one filter specification, so a page and its total are built from the same
 * predicate. The private specifications at the end supply the search, the duplicate check and the
 * lookup by Uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.BaseDto;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.Adapter;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Solution.LoyaltyApplication.Code;
using VallaLio.Solution.LoyaltyApplication.Domain.Infrastructure;
using VallaLio.Solution.LoyaltyApplication.Domain.StaffContext;
using VallaLio.Solution.LoyaltyApplication.Service.GroupContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.GroupContext
{
    internal class GroupService
    {
        #region IDataContext and Views

        /// <summary>
        /// Every view and every StaffService in this class is obtained from this one context, and
        /// ApplyChanges is called on it to commit.
        /// </summary>
        readonly IDataContext context;
        public GroupService(IDataContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// The view is fetched from the context on each access and is not cached in a field.
        /// </summary>
        IDataView<GroupStaff, Guid> ViewGroupStaff
        {
            get { return context.GetView<GroupStaff, Guid>(); }
        }

        IDataView<GroupMarketingDivision, int> ViewGroupMarketingDivision
        {
            get { return context.GetView<GroupMarketingDivision, int>(); }
        }


        #endregion


        #region IGroupService

        /// <summary>
        /// Returns every division, with no filter, ordering or paging.
        /// </summary>
        public IEnumerable<GroupMarketingDivision> GetGroupMarketingDivisions()
        {
            return ViewGroupMarketingDivision.GetAll(); ;
        }     

        /// <summary>
        /// Rejects the add when an active record already has the same UidCode and UidSerie,
        /// compared ignoring case; a deactivated record does not block it. Only this method
        /// commits, because NewGroupStaff only stages the entity.
        /// </summary>
        public GroupStaff AddGroupStaff(GroupStaffSaveDto groupStaffInfo, IUserManagementApplicationService userManagementSvc)
        {
            // Create a new GroupStaff and save into Repository
            var previousGroupStaffs = ViewGroupStaff.Query(
                SpecGroupStaffPrevious(groupStaffInfo.Staff.Person.UidCode, groupStaffInfo.Staff.Person.UidSerie));
            if (previousGroupStaffs.Any())
                throw BusinessRulesCode.GroupStaffPrevious.NewBusinessException();

            GroupStaff groupStaff = NewGroupStaff(groupStaffInfo, userManagementSvc);

            context.ApplyChanges();
            return groupStaff;
        }

        /// <summary>
        /// Stages a new GroupStaff without committing. It fails if the user link is already
        /// activated, then gets or creates the Staff, saves the user, stores the returned user id
        /// and adds the entity to the view.
        /// </summary>
        public GroupStaff NewGroupStaff(GroupStaffSaveDto groupStaffInfo, IUserManagementApplicationService userManagementSvc)
        {
            // The same link, built from the GS{0} pattern and the person's UidSerie, is used both
            // for the activation check and for the save below.
            var userLink = new UserLink(userManagementSvc, "GS{0}", groupStaffInfo.Staff.Person.UidSerie);
            if (userLink.EvalIfActivated())
                throw BusinessRulesCode.UserExists.NewBusinessException();

            
            var staffSvc = new StaffService(context);
            // May return an existing Staff, and its Id becomes the GroupStaff Id below.
            var staff = staffSvc.GetOrNewStaff(groupStaffInfo.Staff);  

            // The key must be taken from the Staff because the Staff navigation is mapped through
            // Id, and the user attributes below also need this Id before the entity is added.
            var groupStaff = 
                new GroupStaff
                {
                    Id = staff.Id, //Comparte el Id con Staff
                    CreatedDate = DateTimeOffset.Now,
                    Staff = staff,
                    StaffRoleCode = groupStaffInfo.StaffRoleCode,
                };

            // The user is saved before the entity is added so its id is known. The attributes
            // store the person, staff and group staff ids, with the last two equal because they
            // share the key.
            var userDto = userLink.Save(new
                {
                    groupStaffInfo.Staff.Person.FirstName,
                    groupStaffInfo.Staff.Person.LastName,
                    groupStaffInfo.Staff.Person.Email,
                    groupStaffInfo.Staff.Person.UidCode,
                    groupStaffInfo.Staff.Person.UidSerie,
                    groupStaffInfo.Roles,
                    groupStaffInfo.StaffRoleCode,
                    ScopeCode = CodeConst.Scope.Group.Code,
                    Attributes = new List<AttributeValueDto>
					{
						 new AttributeValueDto
						 {
							 ApplyToUser = true,
							 AttributeCode = CodeConst.Attribute.PersonId.Code,
							 Value = staff.Person.Id.ToString()
						 },
						 new AttributeValueDto()
						 {
							 ApplyToUser = true,
							 AttributeCode = CodeConst.Attribute.Scope.Code,
							 Value = CodeConst.Scope.Group.Code
						 },
						 new AttributeValueDto()
						 {
							 ApplyToUser = true,
							 AttributeCode = CodeConst.Attribute.StaffType.Code,
							 Value = CodeConst.StaffType.GroupStaff.Code
						 },
                         new AttributeValueDto()
                         {
                             ApplyToUser = true,
                             AttributeCode = CodeConst.Attribute.GroupStaffId.Code,
                             Value = groupStaff.Id.ToString()
                         },
                         new AttributeValueDto()
                         {
                             ApplyToUser = true,
                             AttributeCode = CodeConst.Attribute.StaffId.Code,
                             Value = staff.Id.ToString()
                         },
					}
                });

            // ModifyGroupStaff later reads UserId.Value, so a record added without it could not be
            // modified.
            groupStaff.UserId = userDto.Id;

            ViewGroupStaff.Add(groupStaff);

            return groupStaff;
        }

        /// <summary>
        /// Turns each sort field, matched ignoring case, into ordering expressions in the order
        /// given, and skips unknown fields. For example, [Uid desc, LastName asc] becomes UidCode
        /// desc, UidSerie desc, LastName asc. An empty list passes no ordering.
        /// </summary>
        public IEnumerable<GroupStaff> QueryGroupStaff(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo)
        {
            var ordering = new List<IOrderByExpression<GroupStaff>>();
            foreach (var sort in sortInfo)
            {
                if (sort.Field.Equals("LastName", StringComparison.InvariantCultureIgnoreCase))
                    ordering.Add(new OrderByExpression<GroupStaff, string>(pt => pt.Staff.Person.LastName, sort.Direction));
                if (sort.Field.Equals("FirstName", StringComparison.InvariantCultureIgnoreCase))
                    ordering.Add(new OrderByExpression<GroupStaff, string>(pt => pt.Staff.Person.FirstName, sort.Direction));
                if (sort.Field.Equals("Uid", StringComparison.InvariantCultureIgnoreCase))
                {
                    ordering.Add(new OrderByExpression<GroupStaff, string>(pt => pt.Staff.Person.UidCode, sort.Direction));
                    ordering.Add(new OrderByExpression<GroupStaff, string>(pt => pt.Staff.Person.UidSerie, sort.Direction));
                }
                if (sort.Field.Equals("StaffRoleCode", StringComparison.InvariantCultureIgnoreCase))
                    ordering.Add(new OrderByExpression<GroupStaff, string>(pt => pt.Staff.GroupStaff.StaffRoleCode, sort.Direction));
            }

            // Uses the same specification as CountGroupStaff, so a page and its total count use
            // the same filter.
            return ViewGroupStaff.Query(
                pageIndex,
                pageSize,
                ordering.ToArray(),
                GetGroupStaffSpecification(
                    filterInfo
                    ));
        }

        /// <summary>
        /// Updates the linked user first, then the Staff, then the GroupStaff's own fields, and
        /// commits once at the end. It throws a business exception when no record has the given Id.
        /// </summary>
        public GroupStaff ModifyGroupStaff(GroupStaffSaveDto groupStaffInfo, IUserManagementApplicationService userManagementSvc)
        {
            var groupStaff = GetGroupStaff(groupStaffInfo.Id);
            if (groupStaff == null)
                throw BusinessRulesCode.GroupStaffNotExists.NewBusinessException();

            // Update GroupStaff
            ITypeAdapter adapter = TypeAdapterFactory.CreateTypeAdapter();

            // UserId.Value throws if this record has no linked user.
            var user = userManagementSvc.GetUser(groupStaff.UserId.Value);
            user.Email = groupStaffInfo.Staff.Person.Email;
            user.UidSerie = groupStaffInfo.Staff.Person.UidSerie;
            user.UidCode = groupStaffInfo.Staff.Person.UidCode;
            user.FirstName = groupStaffInfo.Staff.Person.FirstName;
            user.LastName = groupStaffInfo.Staff.Person.LastName;
            user.Roles = groupStaffInfo.Roles;
            // The role code is also written as a user attribute so the user record follows the
            // staff role.
            user.SetAttributeValue(CodeConst.Attribute.StaffRole.Code, groupStaffInfo.StaffRoleCode, true);
            userManagementSvc.ModifyUser(user);

            var staffSvc = new StaffService(context);                     
            staffSvc.UpdateStaff(groupStaffInfo.Staff, groupStaff.Staff);

            // A null note clears the date, which reactivates the record. Otherwise an existing
            // date is kept, and only a first deactivation takes the current time. For example:
            // note set and stored date null gives now; note set and stored date D keeps D; note
            // null gives null.
            groupStaffInfo.DeactivatedDate = groupStaffInfo.DeactivateNote == null ? (DateTimeOffset?)null : groupStaff.DeactivatedDate ?? DateTimeOffset.Now;
            // Only these three values are passed to the adapter, so no other GroupStaff field is
            // taken from the DTO here.
            adapter.Adapt(new
            {
                groupStaffInfo.StaffRoleCode,
                groupStaffInfo.DeactivatedDate,
                groupStaffInfo.DeactivateNote,
            }, groupStaff);


            ViewGroupStaff.Modify(groupStaff);
            context.ApplyChanges();

            return groupStaff;

        }

        public GroupStaff GetGroupStaff(Guid id)
        {
            return ViewGroupStaff.Get(id);
        }

        /// <summary>
        /// Returns the same record as GetGroupStaff(Guid).
        /// </summary>
        public GroupStaff GetGroupStaffCustomerInfo(Guid id)
        {
            return ViewGroupStaff.Get(id);
        }

        /// <summary>
        /// Unlike the duplicate check, this also matches deactivated records, and it returns the
        /// first match or null.
        /// </summary>
        public GroupStaff GetGroupStaff(string uidCode, string uidSerie)
        {
            return ViewGroupStaff.Query(
                SpecExistingGroupStaff(uidCode, uidSerie)).FirstOrDefault();
        }

        public int CountGroupStaff(FilterInfo filterInfo)
        {
            return ViewGroupStaff.Count(
                GetGroupStaffSpecification(
                filterInfo));
        }

        #endregion

        #region Specifications

        /// <summary>
        /// Starts from an always-true specification, so a null filter or any Spec other than
        /// FullSearch matches every record.
        /// </summary>
        private static Specification<GroupStaff> GetGroupStaffSpecification(FilterInfo filterInfo)
        {
            Specification<GroupStaff> where = new TrueSpecification<GroupStaff>();

            if (filterInfo != null && filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                    where &= SpecGroupStaffByFullSearch(filterInfo.Value);

                return where;
        }

        /// <summary>
        /// Matches when the value occurs, ignoring case, in the last name, the first name or the
        /// UidSerie. For example, "an" matches a FirstName of "Ana".
        /// </summary>
        private static Specification<GroupStaff> SpecGroupStaffByFullSearch(string value)
        {
            Specification<GroupStaff> where = new DirectSpecification<GroupStaff>(
                s => s.Staff.Person.LastName.ToLower().Contains(value.ToLower()));
            where |= new DirectSpecification<GroupStaff>(
                    s => s.Staff.Person.FirstName.ToLower().Contains(value.ToLower()));
            where |= new DirectSpecification<GroupStaff>(
                    s => s.Staff.Person.UidSerie.ToLower().Contains(value.ToLower()));


            return where;
        }


        /// <summary>
        /// Matches only active duplicates: both Uid parts equal ignoring case and no
        /// DeactivatedDate.
        /// </summary>
        private static Specification<GroupStaff> SpecGroupStaffPrevious(string uidCode, string uidSerie)
        {
            return new AndSpecification<GroupStaff>(
                new DirectSpecification<GroupStaff>(
                r => r.Staff.Person.UidSerie.Equals(
                    uidSerie, StringComparison.InvariantCultureIgnoreCase) && r.Staff.Person.UidCode.Equals(
                    uidCode, StringComparison.InvariantCultureIgnoreCase)),
                new DirectSpecification<GroupStaff>(r => r.DeactivatedDate == null));
        }

        /// <summary>
        /// Matches on both Uid parts ignoring case, whatever the deactivation state.
        /// </summary>
        private static Specification<GroupStaff> SpecExistingGroupStaff(string uidCode, string uidSerie)
        {
            return new DirectSpecification<GroupStaff>(
                g => g.Staff.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)
                    && g.Staff.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion
    }

}
