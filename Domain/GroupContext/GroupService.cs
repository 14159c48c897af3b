/*
 * Manages group staff records: it creates them together with a linked user account, edits them,
 * lists and counts them with paging, sorting and filtering, and gives gift points to staff who are
 * also customers. All reads and writes go through views taken from one shared data context.
 * AddGroupStaff, ModifyGroupStaff and MasivePointsAsignment stage their changes and then call
 * ApplyChanges on that context. NewGroupStaff only adds to the view and leaves applying changes to
 * its caller. Incoming DTOs are normalized in place by TrimGroupStaff before their values reach
 * the user account or the entities.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.GroupContext
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;
    using VallaLio.Business.Membership.Service.BaseDto;
    using VallaLio.Business.Membership.Service.UserManagement;
    using VallaLio.Seed.NLayer.Data;
    using VallaLio.Seed.NLayer.Data.Ordering;
    using VallaLio.Seed.NLayer.Domain;
    using VallaLio.Seed.NLayer.Domain.Specification;
    using VallaLio.Solution.SmartLoyalty.Code;
    using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
    using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
    using VallaLio.Solution.SmartLoyalty.Domain.StaffContext;
    using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
    using VallaLio.Solution.SmartLoyalty.Service.CustomerContext;
    using VallaLio.Solution.SmartLoyalty.Service.GroupContext;

    class GroupService
    {
        /// <summary>
        /// Shared by every view and by the StaffService instances built in this class, so staff
        /// changes and group staff changes are applied together by one ApplyChanges call.
        /// </summary>
        readonly IDataContext context;

        public GroupService(IDataContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Each access asks the context for the view again; no view is cached in a field.
        /// </summary>
        IDataView<GroupStaff, Guid> ViewGroupStaff
        {
            get { return this.context.GetView<GroupStaff, Guid>();}
        }

        IDataView<Customer, Guid> ViewCustomer
        {
            get { return this.context.GetView<Customer, Guid>(); }
        }

        IDataView<GroupMarketingDivision, int> ViewGroupMarketingDivision
        {
            get { return this.context.GetView<GroupMarketingDivision, int>(); }
        }

        #region PUBLIC METHODS

        public IEnumerable<GroupMarketingDivision> GetGroupMarketingDivisions()
        {
            return ViewGroupMarketingDivision.GetAll();
        }

        /// <summary>
        /// Rejects the request when an active group staff, meaning one with a null DeactivatedDate,
        /// already has the same uid code and serie, compared case-insensitively. The check uses the
        /// values as received, before NewGroupStaff trims them, and ApplyChanges runs only after
        /// NewGroupStaff has staged everything.
        /// </summary>
        public GroupStaff AddGroupStaff(GroupStaffSaveDto groupStaffInfo, IUserManagementApplicationService userManagementSvc)
        {
            var previousGroupStaffs = ViewGroupStaff.Query(SpecGroupStaffPrevious(groupStaffInfo.Staff.Person.UidCode, groupStaffInfo.Staff.Person.UidSerie));
            
            if(previousGroupStaffs.Any())
            {
                throw BusinessRulesCode.GroupStaffPrevious.NewBusinessException();
            }

            var groupStaff = this.NewGroupStaff(groupStaffInfo, userManagementSvc);

            context.ApplyChanges();

            return groupStaff;
        }

        public GroupStaff NewGroupStaff(GroupStaffSaveDto groupStaffInfo, IUserManagementApplicationService userManagementSvc)
        {
            // Trimming comes first, so the user link, the customer comparison and the saved user
            // all see normalized names, email and serie.
            TrimGroupStaff(groupStaffInfo);

            // The format is passed with the serie as the first argument and the uid code as the
            // second; if the link reports itself activated, creation stops before any staff is
            // created.
            var userLink = new UserLink(userManagementSvc, "GS{0}{1}", groupStaffInfo.Staff.Person.UidSerie, groupStaffInfo.Staff.Person.UidCode);

            if (userLink.EvalIfActivated())
            {
                throw BusinessRulesCode.UserExists.NewBusinessException();
            }

            var staffSvc = new StaffService(context);

            var staff = staffSvc.GetOrNewStaff(groupStaffInfo.Staff);

            // The group staff reuses the staff's Id as its own key, so the GroupStaffId and
            // StaffId attributes written below always carry the same value.
            var groupStaff = new GroupStaff()
            {
                Id = staff.Id,
                CreatedDate = DateTimeOffset.UtcNow,
                Staff = staff,
                StaffRoleCode = groupStaffInfo.StaffRoleCode,
            };

            // The customer is looked up by the person Id from the DTO. When one exists, the
            // trimmed staff data must match its basic data, otherwise creation is refused rather
            // than letting staff data overwrite the customer's person.
            var customer = ViewCustomer.Get(groupStaffInfo.Staff.Person.Id);
            if (customer != null && !VerifyCustomerBasicData(customer, groupStaffInfo))
            {
                throw BusinessRulesCode.StaffCustomerModifyNotAllowed.NewBusinessException();
            }

            // The user is saved before the group staff is added to the view, because its Id is
            // needed for UserId; the attributes record person, scope, staff type, group staff and
            // staff identifiers.
            var user = userLink.Save(groupStaffInfo.Staff.Person.FirstName,
                groupStaffInfo.Staff.Person.LastName,
                groupStaffInfo.Staff.Person.Email,
                groupStaffInfo.Staff.Person.UidCode,
                groupStaffInfo.Staff.Person.UidSerie,
                groupStaffInfo.Roles,
                CodeConst.Scope.Group.Code,
                groupStaffInfo.StaffRoleCode,
                new List<AttributeValueDto>
                {
                    new AttributeValueDto { ApplyToUser = true, AttributeCode = CodeConst.Attribute.PersonId.Code, Value = staff.Person.Id.ToString() },
                    new AttributeValueDto { ApplyToUser = true, AttributeCode = CodeConst.Attribute.Scope.Code, Value = CodeConst.Scope.Group.Code },
                    new AttributeValueDto { ApplyToUser = true, AttributeCode = CodeConst.Attribute.StaffType.Code, Value = CodeConst.StaffType.GroupStaff.Code },
                    new AttributeValueDto { ApplyToUser = true, AttributeCode = CodeConst.Attribute.GroupStaffId.Code, Value = groupStaff.Id.ToString() },
                    new AttributeValueDto { ApplyToUser = true, AttributeCode = CodeConst.Attribute.StaffId.Code, Value = staff.Id.ToString() }
                });

            // ModifyGroupStaff later reads this value with .Value to load the user, so every group
            // staff created here carries a user id.
            groupStaff.UserId = user.Id;

            // Only staged in the view; the caller must call ApplyChanges, as AddGroupStaff does.
            this.ViewGroupStaff.Add(groupStaff);

            return groupStaff;
        }

        /// <summary>
        /// Each sort entry is matched case-insensitively against four field names, and unknown
        /// names are ignored. "Uid" adds two orderings, uid code then serie. Orderings keep the
        /// order of sortInfo, and sortInfo must not be null because it is enumerated directly.
        /// </summary>
        public IEnumerable<GroupStaff> QueryGroupStaff(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo)
        {
            var orders = new List<IOrderByExpression<GroupStaff>>();

            foreach (var item in sortInfo)
            {
                if (item.Field.Equals("LastName", StringComparison.InvariantCultureIgnoreCase))
                {
                    orders.Add(new OrderByExpression<GroupStaff, string>(pt => pt.Staff.Person.LastName, item.Direction));
                }

                if (item.Field.Equals("FirstName", StringComparison.InvariantCultureIgnoreCase))
                {
                    orders.Add(new OrderByExpression<GroupStaff, string>(pt => pt.Staff.Person.FirstName, item.Direction));
                }

                if (item.Field.Equals("Uid", StringComparison.InvariantCultureIgnoreCase))
                {
                    orders.Add(new OrderByExpression<GroupStaff, string>(pt => pt.Staff.Person.UidCode, item.Direction));
                    orders.Add(new OrderByExpression<GroupStaff, string>(pt => pt.Staff.Person.UidSerie, item.Direction));
                }

                if (item.Field.Equals("StaffRoleCode", StringComparison.InvariantCultureIgnoreCase))
                {
                    orders.Add(new OrderByExpression<GroupStaff, string>(pt => pt.Staff.GroupStaff.StaffRoleCode, item.Direction));
                }
            }

            // The same filter-to-specification mapping is used by CountGroupStaff, so page
            // contents and the total count agree.
            var spec = GetGroupStaffSpecification(filterInfo);

            return this.ViewGroupStaff.Query(pageIndex, pageSize, orders.ToArray(), spec);
        }

        public GroupStaff ModifyGroupStaff(GroupStaffSaveDto groupStaffInfo, IUserManagementApplicationService userManagementSvc)
        {
            var groupStaff = this.GetGroupStaff(groupStaffInfo.Id);

            // Unlike creation, a modification needs an existing record; the DTO Id is the group
            // staff key.
            if (groupStaff == null)
            {
                throw BusinessRulesCode.GroupStaffNotExists.NewBusinessException();
            }

            // Here the customer comparison runs before TrimGroupStaff, so it compares the DTO
            // values as received.
            var customer = ViewCustomer.Get(groupStaffInfo.Staff.Person.Id);
            if (customer != null && !VerifyCustomerBasicData(customer, groupStaffInfo))
            {
                throw BusinessRulesCode.StaffCustomerModifyNotAllowed.NewBusinessException();
            }

            TrimGroupStaff(groupStaffInfo);

            // UserId.Value throws if the record has no user id.
            var user = userManagementSvc.GetUser(groupStaff.UserId.Value);

            user.Email = groupStaffInfo.Staff.Person.Email;
            user.UidSerie = groupStaffInfo.Staff.Person.UidSerie;
            user.UidCode = groupStaffInfo.Staff.Person.UidCode;
            user.FirstName = groupStaffInfo.Staff.Person.FirstName;
            user.LastName = groupStaffInfo.Staff.Person.LastName;
            user.Roles = groupStaffInfo.Roles;

            // Only the staff role attribute is refreshed; the other attributes written at creation
            // are left as they were.
            user.SetAttributeValue(CodeConst.Attribute.StaffRole.Code, groupStaffInfo.StaffRoleCode);

            userManagementSvc.ModifyUser(user);

            var staffSvc = new StaffService(this.context);

            // Staff changes are staged on the shared context and applied with the rest below.
            staffSvc.UpdateStaff(groupStaffInfo.Staff, groupStaff.Staff);

            // A non-null note after trimming marks the staff as deactivated. An existing
            // deactivation date is kept, otherwise the current time is used, and a null note sets
            // the date to null. Example: note "left" with a stored date D keeps D, and a note of "
            // " is trimmed to null, giving a null date.
            groupStaffInfo.DeactivatedDate = groupStaffInfo.DeactivateNote != null ? (DateTimeOffset?)(groupStaff.DeactivatedDate ?? DateTimeOffset.UtcNow) : null;

            GroupAdapter.AdaptToGroupStaff(groupStaffInfo, groupStaff);

            this.ViewGroupStaff.Modify(groupStaff);

            this.context.ApplyChanges();

            return groupStaff;
        }

        public GroupStaff GetGroupStaff(Guid id)
        {
            return this.ViewGroupStaff.Get(id);
        }

        /// <summary>
        /// Returns exactly what GetGroupStaff(id) returns.
        /// </summary>
        public GroupStaff GetGroupStaffCustomerInfo(Guid id)
        {
            return this.ViewGroupStaff.Get(id);
        }

        /// <summary>
        /// Matches on uid code and serie case-insensitively and includes deactivated records,
        /// unlike the check in AddGroupStaff.
        /// </summary>
        public GroupStaff GetGroupStaff(string uidCode, string uidSerie)
        {
            return ViewGroupStaff.Query(SpecExistingGroupStaff(uidCode, uidSerie)).FirstOrDefault();
        }

        /// <summary>
        /// The batch's MasivePoints is the default amount for entries without their own value;
        /// changes are applied only after every entry has been processed.
        /// </summary>
        public MasiveEmployeePointsAsignationDto MasivePointsAsignment(MasiveEmployeePointsAsignationDto masiveEmployeePointsAsignationInfo, ICustomerApplicationService customerSvc)
        {
            var assignation = AsignPointToEmployee(masiveEmployeePointsAsignationInfo, masiveEmployeePointsAsignationInfo.MasivePoints, customerSvc);

            this.context.ApplyChanges();

            return assignation;
        }

        public int CountGroupStaff(FilterInfo filterInfo)
        {
            return this.ViewGroupStaff.Count(GetGroupStaffSpecification(filterInfo));
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Mutates the DTO in place. Null or whitespace-only values become null, names are
        /// title-cased, email is lowercased, and address and phone names get a capital first
        /// letter. UidCode is not touched, and Phones must not be null because its Count is read.
        /// </summary>
        private static void TrimGroupStaff(GroupStaffSaveDto groupStaffInfo)
        {
            groupStaffInfo.DeactivateNote = string.IsNullOrWhiteSpace(groupStaffInfo.DeactivateNote) ? null : groupStaffInfo.DeactivateNote.Trim();

            groupStaffInfo.Staff.Person.FirstName = string.IsNullOrWhiteSpace(groupStaffInfo.Staff.Person.FirstName) ? null : ToTitleCase(groupStaffInfo.Staff.Person.FirstName.Trim());
            groupStaffInfo.Staff.Person.LastName = string.IsNullOrWhiteSpace(groupStaffInfo.Staff.Person.LastName) ? null : ToTitleCase(groupStaffInfo.Staff.Person.LastName.Trim());
            groupStaffInfo.Staff.Person.Email = string.IsNullOrWhiteSpace(groupStaffInfo.Staff.Person.Email) ? null : groupStaffInfo.Staff.Person.Email.ToLowerInvariant().Trim();
            groupStaffInfo.Staff.Person.UidSerie = string.IsNullOrWhiteSpace(groupStaffInfo.Staff.Person.UidSerie) ? null : groupStaffInfo.Staff.Person.UidSerie.Trim();

            if (groupStaffInfo.Staff.Person.Address != null)
            {
                groupStaffInfo.Staff.Person.Address.Apartment = string.IsNullOrWhiteSpace(groupStaffInfo.Staff.Person.Address.Apartment) ? null : FirstToCapital(groupStaffInfo.Staff.Person.Address.Apartment.Trim());
                groupStaffInfo.Staff.Person.Address.Floor = string.IsNullOrWhiteSpace(groupStaffInfo.Staff.Person.Address.Floor) ? null : groupStaffInfo.Staff.Person.Address.Floor.Trim();
                groupStaffInfo.Staff.Person.Address.Neighborhood = string.IsNullOrWhiteSpace(groupStaffInfo.Staff.Person.Address.Neighborhood) ? null : FirstToCapital(groupStaffInfo.Staff.Person.Address.Neighborhood.Trim());
                groupStaffInfo.Staff.Person.Address.Street = string.IsNullOrWhiteSpace(groupStaffInfo.Staff.Person.Address.Street) ? null : FirstToCapital(groupStaffInfo.Staff.Person.Address.Street.Trim());
                groupStaffInfo.Staff.Person.Address.StreetNumber = string.IsNullOrWhiteSpace(groupStaffInfo.Staff.Person.Address.StreetNumber) ? null : groupStaffInfo.Staff.Person.Address.StreetNumber.Trim();
                groupStaffInfo.Staff.Person.Address.ZipCode = string.IsNullOrWhiteSpace(groupStaffInfo.Staff.Person.Address.ZipCode) ? null : groupStaffInfo.Staff.Person.Address.ZipCode.Trim();
            }
            
            // Each phone is normalized in place; an empty list skips the loop.
            if (groupStaffInfo.Staff.Person.Phones.Count > 0)
            {
                foreach (var phone in groupStaffInfo.Staff.Person.Phones)
                {
                    phone.AreaCode = string.IsNullOrWhiteSpace(phone.AreaCode) ? null : phone.AreaCode.Trim();
                    phone.CountryCode = string.IsNullOrWhiteSpace(phone.CountryCode) ? null : phone.CountryCode.Trim();
                    phone.Name = string.IsNullOrWhiteSpace(phone.Name) ? null : FirstToCapital(phone.Name.Trim());
                    phone.Number = string.IsNullOrWhiteSpace(phone.Number) ? null : phone.Number.Trim();
                }
            }
        }

        /// <summary>
        /// Only the first character is uppercased and the rest is left as is, for example "main
        /// street" becomes "Main street"; null or whitespace input is returned unchanged.
        /// </summary>
        private static string FirstToCapital(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return data;
            }

            var chars = data.ToCharArray();
            chars[0] = chars[0].ToString(CultureInfo.InvariantCulture).ToUpperInvariant().ToCharArray()[0];

            return new string(chars);
        }

        /// <summary>
        /// The text is lowercased first because TextInfo.ToTitleCase leaves all-uppercase words
        /// unchanged. For example "SMITH" becomes "smith" and then "Smith"; the current culture
        /// decides word casing.
        /// </summary>
        private static string ToTitleCase(string data)
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(data.ToLowerInvariant());
        }
        #endregion

        #region SPECIFICATIONS

        /// <summary>
        /// Starts from a specification that matches everything, so a null filter or an unknown Spec
        /// name returns all records. When filterInfo is given, its Spec must not be null.
        /// </summary>
        private static Specification<GroupStaff> GetGroupStaffSpecification(FilterInfo filterInfo)
        {
            Specification<GroupStaff> spec = new TrueSpecification<GroupStaff>();

            if (filterInfo != null)
            {
                if (filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                {
                    spec &= SpecGroupStaffByFullSearch(filterInfo.Value);
                }
                if (filterInfo.Spec.Equals("GroupStaffIsCustomer", StringComparison.InvariantCultureIgnoreCase))
                {
                    spec &= SpecGroupStaffAndCustomer();
                }
                if (filterInfo.Spec.Equals("GroupStaffIsNotEmployee", StringComparison.InvariantCultureIgnoreCase))
                {
                    spec &= SpecGroupStaffNotEmployee();
                }
            }

            return spec;
        }

        /// <summary>
        /// Matches staff whose own record is not deactivated and whose person has a customer that
        /// is also not deactivated.
        /// </summary>
        private static Specification<GroupStaff> SpecGroupStaffAndCustomer()
        {
            Specification<GroupStaff> spec;

            spec = new DirectSpecification<GroupStaff>(groupStaff => 
                        groupStaff.Staff.GroupStaff.DeactivatedDate.HasValue == false
                        && groupStaff.Staff.Person.Customer != null
                        && groupStaff.Staff.Person.Customer.DeativatedDate.HasValue == false);

            return spec;
        }

        private static Specification<GroupStaff> SpecGroupStaffNotEmployee()
        {
            Specification<GroupStaff> spec;

            // Excludes staff whose role code equals the group employee code, ignoring case.
            spec = new DirectSpecification<GroupStaff>(s => s.Staff.GroupStaff.StaffRoleCode.Equals(CodeConst.StaffRole.GroupEmployee.Code, StringComparison.CurrentCultureIgnoreCase) == false);

            return spec;
        }

        /// <summary>
        /// ORs case-insensitive substring matches on last name, first name and uid serie; uid code
        /// is not searched.
        /// </summary>
        private static Specification<GroupStaff> SpecGroupStaffByFullSearch(string value)
        {
            Specification<GroupStaff> specification;
            specification = new DirectSpecification<GroupStaff>(s => s.Staff.Person.LastName.ToLower().Contains(value.ToLower()));
            specification |= new DirectSpecification<GroupStaff>(s => s.Staff.Person.FirstName.ToLower().Contains(value.ToLower()));
            specification |= new DirectSpecification<GroupStaff>(s => s.Staff.Person.UidSerie.ToLower().Contains(value.ToLower()));

            // Role names are matched in memory against the code constants, and only the matching
            // codes are pushed into the query. Example: "man" matches any role whose name contains
            // "man", and staff holding those role codes are included.
            var staffRole = CodeConst.StaffRole.Values()
                .Where(sr => sr.Name.ToLower().Contains(value.ToLower()))
                .Select(r => r.Code.ToLower())
                .ToList();

            // Without a matching role name no role condition is added, so the result depends only
            // on the three name and serie matches.
            if (staffRole.Any())
            {
                specification |= new DirectSpecification<GroupStaff>(s => staffRole.Contains(s.Staff.GroupStaff.StaffRoleCode.ToLower()));
            }

            return specification;
        }

        /// <summary>
        /// Finds active records, those with a null DeactivatedDate, that have both the given serie
        /// and uid code.
        /// </summary>
        private static Specification<GroupStaff> SpecGroupStaffPrevious(string uidCode, string uidSerie)
        {
            var spec = new DirectSpecification<GroupStaff>(r => 
                r.Staff.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase)
                && r.Staff.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase));

            return new AndSpecification<GroupStaff>(spec, new DirectSpecification<GroupStaff>(r => r.DeactivatedDate == null));
        }

        private static Specification<GroupStaff> SpecExistingGroupStaff(string uidCode, string uidSerie)
        {
            return new DirectSpecification<GroupStaff>(g => g.Staff.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase) 
                                                             && g.Staff.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion

        /// <summary>
        /// True only when all five fields are equal ignoring case under the current culture; two
        /// nulls count as equal, so an empty email on both sides passes.
        /// </summary>
        private bool VerifyCustomerBasicData(Customer customer, GroupStaffSaveDto groupStaffInfo)
        {
            return string.Equals(groupStaffInfo.Staff.Person.FirstName, customer.Person.FirstName, StringComparison.CurrentCultureIgnoreCase)
                   && string.Equals(groupStaffInfo.Staff.Person.LastName, customer.Person.LastName, StringComparison.CurrentCultureIgnoreCase)
                   && string.Equals(groupStaffInfo.Staff.Person.Email, customer.Person.Email, StringComparison.CurrentCultureIgnoreCase)
                   && string.Equals(groupStaffInfo.Staff.Person.UidCode, customer.Person.UidCode, StringComparison.CurrentCultureIgnoreCase)
                   && string.Equals(groupStaffInfo.Staff.Person.UidSerie, customer.Person.UidSerie, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Each entry's CustomerId is used both as the group staff key and as the customer to
        /// credit. A missing group staff or customer throws and stops the loop, so
        /// MasivePointsAsignment never reaches ApplyChanges for that batch.
        /// </summary>
        private MasiveEmployeePointsAsignationDto AsignPointToEmployee(MasiveEmployeePointsAsignationDto employeePointsAsignationInfo, int points, ICustomerApplicationService customerSvc)
        {
            GroupStaff groupStaff;
            bool assigned;

            foreach (var customer in employeePointsAsignationInfo.EmployeePointsAsignation)
            {
                groupStaff = this.GetGroupStaff(customer.CustomerId);
                if (groupStaff == null)
                {
                    throw BusinessRulesCode.GroupStaffNotExists.NewBusinessException();
                }
                if (groupStaff.Staff.Person.Customer == null)
                {
                    throw BusinessRulesCode.CustomerNotExists.NewBusinessException();
                }
                // An entry's own PointsToAsign wins over the batch default: with a default of 100,
                // an entry of 20 gives 20 and an entry without a value gives 100.
                assigned = customerSvc.AddGiftPointsToCustomer(customer.CustomerId, CodeConst.EventType.AsignPointsToEmployee.Code, customer.PointsToAsign.HasValue ? customer.PointsToAsign : points, DateTimeOffset.UtcNow, CodeConst.EventType.AsignPointsToEmployee.Description);
                // The entry's date is set only when the service reports the points as added.
                if (assigned)
                {
                    customer.LastDateAsignment = DateTimeOffset.UtcNow;
                }
            }

            // The batch date is set when any entry has a date, including dates that were already
            // present on entries in the incoming DTO.
            if (employeePointsAsignationInfo.EmployeePointsAsignation.Any(e => e.LastDateAsignment.HasValue)) 
            {
                employeePointsAsignationInfo.LastDateMasiveAsignment = DateTimeOffset.UtcNow;
            }

            return employeePointsAsignationInfo;
        }

    }
}
