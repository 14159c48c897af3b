/*
 * Manages franchise groups, their staff and their branch offices on top of one IDataContext. Each
 * command loads or builds entities through typed data views, checks code uniqueness and activation
 * rules, and copies identity data into a linked user account through the user management service.
 * It then saves everything with one ApplyChanges(false) call. Query methods turn sort field names
 * into ordering expressions and filter names into combined specifications, then page or count
 * through the same views. The New* methods create entities and linked users but leave saving to
 * the caller, and only NewFranchiseStaff also adds its entity to its view.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using VallaLio.Business.Membership.Service.BaseDto;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.Adapter;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.LoyaltyApplication.Code;
using VallaLio.Solution.LoyaltyApplication.Domain.Infrastructure;
using VallaLio.Solution.LoyaltyApplication.Domain.StaffContext;
using VallaLio.Solution.LoyaltyApplication.Service.FranchiseContext;



namespace VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext
{
    internal class FranchiseService
    {
        /// <summary>
        /// Shared unit of work. Every view, and the LocationService and StaffService created inside
        /// commands, is built on this context, so all their pending changes are saved by the same
        /// ApplyChanges call.
        /// </summary>
        private readonly IDataContext context;

        public FranchiseService(IDataContext context)
        {
            this.context = context;
        }

        #region Private Properties
        /// <summary>
        /// Views are fetched from the context on each property access; the service keeps no view
        /// references of its own.
        /// </summary>
        private IDataView<FranchiseGroup, Guid> ViewFranchiseGroup
        {
            get { return context.GetView<FranchiseGroup, Guid>(); }
        }

        private IDataView<FranchiseGroupPhone, int> ViewFranchiseGroupPhone
        {
            get { return context.GetView<FranchiseGroupPhone, int>(); }
        }

        private IDataView<BranchOfficePhone, int> ViewBranchOfficePhone
        {
            get { return context.GetView<BranchOfficePhone, int>(); }
        }

        private IDataView<BranchOffice, Guid> ViewBranchOffice
        {
            get { return context.GetView<BranchOffice, Guid>(); }
        }

        private IDataView<FranchiseStaff, Guid> ViewFranchiseStaff
        {
            get { return context.GetView<FranchiseStaff, Guid>(); }
        }
        #endregion

        #region Service Commands
        /// <summary>
        /// NewFranchiseGroup validates the request, creates the entity and saves the linked user
        /// account through UserLink. Only after that is the group added to the view and committed,
        /// so the user step always runs before the group is persisted.
        /// </summary>
        public FranchiseGroup AddFranchiseGroup(FranchiseGroupSaveDto franchiseInfo, IUserManagementApplicationService userManagementSvc)
        {
            var newFranchise = NewFranchiseGroup(franchiseInfo, userManagementSvc);

            ViewFranchiseGroup.Add(newFranchise);

            context.ApplyChanges(false);

            return newFranchise;
        }

        /// <summary>
        /// There is no Add call here because NewFranchiseStaff already adds the entity to
        /// ViewFranchiseStaff; this method only commits it.
        /// </summary>
        public FranchiseStaff AddFranchiseStaff(FranchiseStaffSaveDto franchiseStaffInfo, IUserManagementApplicationService userManagementSvc)
        {
            var staffSaved = NewFranchiseStaff(franchiseStaffInfo, userManagementSvc);

            context.ApplyChanges(false);

            return staffSaved;
        }

        public BranchOffice AddBranchOffice(BranchOfficeDto branchOfficeInfo)
        {
            var typeAdapter = TypeAdapterFactory.CreateTypeAdapter();

            // The note is cleared on the caller's DTO before adapting, so a new branch office
            // never starts with a deactivation note, whatever the request carried.
            branchOfficeInfo.DeactivateNote = null;

            var branchOffice = typeAdapter.Adapt<BranchOffice>(branchOfficeInfo);

            // NewBranchOffice rejects a duplicate code, then assigns identity, creation date and
            // the initial points log before the office is added.
            branchOffice = NewBranchOffice(branchOffice);

            ViewBranchOffice.Add(branchOffice);

            context.ApplyChanges(false);

            return branchOffice;
        }

        /// <summary>
        /// Updates the group, its linked user, its phones and its address, then commits them all
        /// together. An unknown Id throws before any change is made.
        /// </summary>
        public FranchiseGroup ModifyFranchiseGroup(FranchiseGroupSaveDto franchiseInfo, IUserManagementApplicationService userManagementApplicationSvc)
        {
            var franchiseGroup = GetFranchiseGroup(franchiseInfo.Id);

            if (franchiseGroup == null)
            {
                throw new BusinessRulesException(string.Format("No existe la franquicia solicitada. Id: {0}, Name: {1}", franchiseInfo.Id, franchiseInfo.Name), "FranchiseNotExists");
            }

            // Uniqueness is checked only when the code text changes. Code.Equals is case-sensitive
            // while the lookup is not. So a change from "ab" to "AB" enters the check, finds this
            // same group, and passes because its own Id is excluded.
            if (!franchiseGroup.Code.Equals(franchiseInfo.Code))
            {
                if (EvalExistsFranchiseGroup(franchiseInfo.Code, franchiseGroup.Id))
                {
                    throw new BusinessRulesException(BusinessRulesCode.DuplicateUid.Message, BusinessRulesCode.DuplicateUid.Code);
                }
            }

            // The linked user is loaded by the stored UserId. Its email, uid and first name are
            // overwritten so they mirror the group, the same way NewFranchiseGroup set them.
            var user = userManagementApplicationSvc.GetUser(franchiseGroup.UserId);

            user.Email = franchiseInfo.Email;

            user.UidSerie = CodeConst.UidType.FranchiseGroupCode.Code;
            user.UidCode = franchiseInfo.Code;
            user.FirstName = franchiseInfo.Name;

            userManagementApplicationSvc.ModifyUser(user);

            // Phones are merged before the scalar fields are copied; every change stays pending
            // until ApplyChanges below.
            MergeFranchiseGroupPhone(franchiseInfo, franchiseGroup);

            var locationSvc = new LocationContext.LocationService(context);

            // The request's address is applied to the current one, and the returned address
            // replaces the group's reference.
            franchiseGroup.Address = locationSvc.UpdateOrNewAddress(franchiseInfo.Address, franchiseGroup.Address);
            
            franchiseGroup.Name = franchiseInfo.Name;
            franchiseGroup.Code = franchiseInfo.Code;
            
            ViewFranchiseGroup.Modify(franchiseGroup);

            context.ApplyChanges(false);

            return franchiseGroup;
        }

        /// <summary>
        /// Mirrors the request into the linked user, updates the staff and person data, and
        /// recomputes the deactivation state, all in one commit.
        /// </summary>
        public FranchiseStaff ModifyFranchiseStaff(FranchiseStaffSaveDto franchiseStaffInfo, IUserManagementApplicationService userManagementSvc)
        {
            var franchiseStaffSaved = GetFranchiseStaff(franchiseStaffInfo.Id);

            if (franchiseStaffSaved == null)
            {
                throw new BusinessRulesException(BusinessRulesCode.FranchiseStaffNotExists.Message,BusinessRulesCode.FranchiseStaffNotExists.Code);
            }
            
            var typeAdapter = TypeAdapterFactory.CreateTypeAdapter();

            // UserId is nullable and .Value throws InvalidOperationException when it is empty, so
            // a saved staff record must already be linked to a user.
            var user = userManagementSvc.GetUser(franchiseStaffSaved.UserId.Value);

            user.Email = franchiseStaffInfo.Staff.Person.Email;
            
            user.UidSerie = franchiseStaffInfo.Staff.Person.UidSerie;
            user.UidCode = franchiseStaffInfo.Staff.Person.UidCode;
            user.FirstName = franchiseStaffInfo.Staff.Person.FirstName;
            user.LastName = franchiseStaffInfo.Staff.Person.LastName;
            // The user's roles are replaced wholesale by the request's list rather than merged.
            user.Roles = franchiseStaffInfo.Roles;

            // The staff role code is also stored as a user attribute, so it follows role changes
            // made here.
            user.SetAttributeValue(CodeConst.Attribute.StaffRole.Code, franchiseStaffInfo.StaffRoleCode, true);

            userManagementSvc.ModifyUser(user);

            var staffService = new StaffService(context);

            // Staff and person details are updated against the already-loaded Staff entity, inside
            // the same context.
            staffService.UpdateStaff(franchiseStaffInfo.Staff, franchiseStaffSaved.Staff);
            // A present note keeps any existing deactivation date, or stamps now on first
            // deactivation. A null note clears the date. Example: staff deactivated earlier with a
            // changed note keeps the earlier date, and removing the note reactivates the record by
            // nulling the date.
            franchiseStaffInfo.DeactivatedDate = franchiseStaffInfo.DeactivateNote != null ? (DateTimeOffset?)(franchiseStaffSaved.DeactivatedDate ?? DateTimeOffset.Now) : null;

            // The anonymous object limits the adapter's source to role code, deactivation date and
            // note, so other fields of the saved entity are not taken from the DTO here.
            typeAdapter.Adapt(new {franchiseStaffInfo.StaffRoleCode, franchiseStaffInfo.DeactivatedDate, franchiseStaffInfo.DeactivateNote}, franchiseStaffSaved);

            ViewFranchiseStaff.Modify(franchiseStaffSaved);

            context.ApplyChanges(false);

            return franchiseStaffSaved;
        }        


        /// <summary>
        /// Enforces the activation rules and code uniqueness, merges phones and address, then
        /// overwrites the office's editable fields and commits.
        /// </summary>
        public BranchOffice ModifyBranchOffice(BranchOfficeDto branchOfficeInfo)
        {
            var branchOfficeSaved = GetBranchOffice(branchOfficeInfo.Id);

            if (branchOfficeSaved == null)
            {
                throw BusinessRulesCode.BranchOfficeByCodeNotExists.NewBusinessException(branchOfficeInfo.Code);
            }

            // The second condition means the saved note is also null, so this block applies only
            // when the office is neither being deactivated nor holding a note. Example: an office
            // activated on date A, not deactivated, with a request carrying date B, is rejected.
            // The same request is allowed if the office already has a DeactivatedDate.
            if (branchOfficeInfo.DeactivateNote == null && branchOfficeInfo.DeactivateNote == branchOfficeSaved.DeactivateNote)
            {
                if (branchOfficeSaved.ActivatedDate.HasValue)
                {
                    if (branchOfficeInfo.ActivatedDate != branchOfficeSaved.ActivatedDate)
                    {
                        if (!branchOfficeSaved.DeactivatedDate.HasValue)
                        {
                            throw BusinessRulesCode.BranchOfficeShouldNotChangeActivate.NewBusinessException();
                        }
                    }
                }
            }

            // The saved ActivatedDate is tested, not the request's. A request that both activates
            // and deactivates a never-activated office is therefore rejected.
            if (!branchOfficeSaved.ActivatedDate.HasValue && branchOfficeInfo.DeactivateNote != null)
            {
                throw new BusinessRulesException(BusinessRulesCode.BranchOfficeDeactivateWithoutActivate.Message, BusinessRulesCode.BranchOfficeDeactivateWithoutActivate.Code);
            }

            // Unlike the franchise group update, the duplicate check runs on every modify. The
            // office's own Id is excluded, so keeping its code unchanged passes.
            if (EvalExistsBranchOffice(branchOfficeInfo.Code, branchOfficeSaved.Id))
            {
                throw BusinessRulesCode.DuplicateCode.NewBusinessException();
            }

            MergeBranchOfficePhone(branchOfficeInfo, branchOfficeSaved);

            // Same rule as for staff: a present note keeps the existing deactivation date or
            // stamps now, and a null note clears it.
            branchOfficeInfo.DeactivatedDate = branchOfficeInfo.DeactivateNote != null ? (DateTimeOffset?)(branchOfficeSaved.DeactivatedDate ?? DateTimeOffset.Now) : null;
            
            var locationSvc = new LocationContext.LocationService(context);

            branchOfficeSaved.Address = locationSvc.UpdateOrNewAddress(branchOfficeInfo.Address, branchOfficeSaved.Address);
            branchOfficeSaved.Name = branchOfficeInfo.Name;
            branchOfficeSaved.Description = branchOfficeInfo.Description;
            // The derived date is written together with the request's note and activation date, so
            // the checks above decide which combinations can reach this point.
            branchOfficeSaved.DeactivatedDate = branchOfficeInfo.DeactivatedDate;
            branchOfficeSaved.DeactivateNote = branchOfficeInfo.DeactivateNote;
            branchOfficeSaved.ActivatedDate = branchOfficeInfo.ActivatedDate;
            branchOfficeSaved.Code = branchOfficeInfo.Code;
            branchOfficeSaved.GroupMarketingDivisionId = branchOfficeInfo.GroupMarketingDivisionId;

            ViewBranchOffice.Modify(branchOfficeSaved);

            context.ApplyChanges(false);

            return branchOfficeSaved;
        }

        #endregion
        #region Query Services

        public FranchiseGroup GetFranchiseGroup(Guid id)
        {
            return ViewFranchiseGroup.Get(id);
        }

        /// <summary>
        /// Case-insensitive match on Code; returns the first match or null.
        /// </summary>
        public FranchiseGroup GetFranchiseGroup(string code)
        {
            return ViewFranchiseGroup
                    .Query(SpecFranchiseGroupFilterByCode(code))
                    .FirstOrDefault();
        }

        public FranchiseStaff GetFranchiseStaff(Guid id)
        {
            return ViewFranchiseStaff.Get(id);
        }

        /// <summary>
        /// Performs the same lookup as GetFranchiseStaff(Guid id).
        /// </summary>
        public FranchiseStaff GetFranchiseStaffCustomerInfo(Guid id)
        {
            return ViewFranchiseStaff.Get(id);
        }

        /// <summary>
        /// Matches on uid code and serie (case-insensitive) whether or not the staff is
        /// deactivated, unlike SpecFranchiseStaffPrevious.
        /// </summary>
        public FranchiseStaff GetFranchiseStaff(string uidCode, string uidSerie)
        {
            return ViewFranchiseStaff
                    .Query(SpecExistingFranchiseStaff(uidCode, uidSerie))
                    .FirstOrDefault();
        }        

        public BranchOffice GetBranchOffice(Guid id)
        {
            return ViewBranchOffice.Get(id);
        }

        public BranchOffice GetBranchOffice(string code)
        {
            // Case-insensitive match on Code; returns the first match or null. It is also used by
            // EvalExistsBranchOffice for duplicate checks.
            var values = ViewBranchOffice.Query(b => b.Code.Equals(code, StringComparison.InvariantCultureIgnoreCase));

            return values.FirstOrDefault();
        }

        /// <summary>
        /// Only "Name" and "Code" are recognised, in any letter case; other field names are
        /// ignored. Orderings are added in sortInfo order. A null sortInfo throws in the foreach,
        /// while an empty one passes no orderings.
        /// </summary>
        public IEnumerable<FranchiseGroup> QueryFranchiseGroup(int pageIndex, int pageSize, IEnumerable<SortInfo> sortInfo, FilterInfo filterInfo = null)
        {
            var orderings = new List<IOrderByExpression<FranchiseGroup>>();

            foreach (var field in sortInfo)
            {
                if (field.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<FranchiseGroup, string>(pt => pt.Name, field.Direction));
                }
                
                if (field.Field.Equals("Code", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<FranchiseGroup, string>(pt => pt.Code, field.Direction));
                }
            }

            // The same specification builder is used by CountFranchiseGroup, so page contents and
            // totals agree for one filter.
            return ViewFranchiseGroup.Query(pageIndex, pageSize, orderings.ToArray(), GetFranchiseGroupSpecification(filterInfo));
        }

        /// <summary>
        /// "Address" sorts by street only. "GroupMarketingDivisionName" and "FranchiseGroupName"
        /// sort through navigation properties. Unrecognised names are skipped.
        /// </summary>
        public IEnumerable<BranchOffice> QueryBranchOffice(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, ICollection<FilterInfo> filterInfo)
        {
            var orderings = new List<IOrderByExpression<BranchOffice>>();

            foreach (var field in sortInfo)
            {
                if (field.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<BranchOffice, string>(pt => pt.Name, field.Direction));
                }
                
                if (field.Field.Equals("Address", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<BranchOffice, string>(pt => pt.Address.Street, field.Direction));
                }

                if (field.Field.Equals("GroupMarketingDivisionName", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<BranchOffice, string>(pt => pt.MarketingDivision.Name, field.Direction));
                }

                if (field.Field.Equals("FranchiseGroupName", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<BranchOffice, string>(pt => pt.FranchiseGroup.Name, field.Direction));
                }
                
                if (field.Field.Equals("ActivatedDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<BranchOffice, DateTimeOffset?>(pt => pt.ActivatedDate, field.Direction));
                }

                if (field.Field.Equals("DeactivatedDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<BranchOffice, DateTimeOffset?>(pt => pt.DeactivatedDate, field.Direction));
                }

                if (field.Field.Equals("Code", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<BranchOffice, string>(pt => pt.Code, field.Direction));
                }
            }

            return ViewBranchOffice.Query(pageIndex, pageSize, orderings.ToArray(), GetBranchOfficeSpecification(filterInfo));
        }

        /// <summary>
        /// Results are always limited to the given franchise group, whatever the filter says.
        /// </summary>
        public IEnumerable<FranchiseStaff> QueryFranchiseStaff(Guid franchiseGroupId, int pageIndex,int pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo)
        {
            var orderings = new List<IOrderByExpression<FranchiseStaff>>();

            foreach (var field in sortInfo)
            {
                if (field.Field.Equals("LastName", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<FranchiseStaff, string>(pt => pt.Staff.Person.LastName, field.Direction));
                }
                
                if (field.Field.Equals("FirstName", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<FranchiseStaff, string>(pt => pt.Staff.Person.FirstName, field.Direction));
                }

                if (field.Field.Equals("Uid", StringComparison.InvariantCultureIgnoreCase))
                {
                    // "Uid" adds two orderings, code first then serie. Staff with code 100 and
                    // series B and A therefore sort as (100,A), (100,B) when ascending.
                    orderings.Add(new OrderByExpression<FranchiseStaff, string>(pt => pt.Staff.Person.UidCode, field.Direction));
                    orderings.Add(new OrderByExpression<FranchiseStaff, string>(pt => pt.Staff.Person.UidSerie, field.Direction));
                }

                if (field.Field.Equals("StaffRoleCode", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderings.Add(new OrderByExpression<FranchiseStaff, string>(pt => pt.Staff.GroupStaff.StaffRoleCode, field.Direction));
                }
            }

            return ViewFranchiseStaff.Query(pageIndex, pageSize, orderings.ToArray(), GetFranchiseStaffSpecification(franchiseGroupId, filterInfo));
        }

        /// <summary>
        /// Counting uses the same specification as the matching query, so counts match the paged
        /// results.
        /// </summary>
        public int CountFranchiseGroup(FilterInfo filterInfo)
        {
            return ViewFranchiseGroup.Count(GetFranchiseGroupSpecification(filterInfo));
        }
        
        public int CountBranchOffice(ICollection<FilterInfo> filterInfo)
        {
            return ViewBranchOffice.Count(GetBranchOfficeSpecification(filterInfo));
        }

        public int CountFranchiseStaff(Guid franchiseGroupId, FilterInfo filterInfo)
        {
            return ViewFranchiseStaff.Count(GetFranchiseStaffSpecification(franchiseGroupId, filterInfo));
        }

        #endregion

        #region New Operations
        /// <summary>
        /// Rejects the request when UserLink, built from the format "FA{0}" and the group code,
        /// reports an activated user, or when another group already has the code. It returns the
        /// new group with its user linked but does not add it to any view.
        /// </summary>
        public FranchiseGroup NewFranchiseGroup(FranchiseGroupSaveDto franchiseInfo, IUserManagementApplicationService userManagementSvc)
        {
            var userLink = new UserLink(userManagementSvc, "FA{0}", franchiseInfo.Code);

            if (userLink.EvalIfActivated())
            {
                throw new BusinessRulesException(BusinessRulesCode.UserExists.Message, BusinessRulesCode.UserExists.Code);
            }

            if (EvalExistsFranchiseGroup(franchiseInfo.Code))
            {
                throw BusinessRulesCode.DuplicateCode.NewBusinessException();
            }

            var typeAdapter = TypeAdapterFactory.CreateTypeAdapter();

            var franchise = new FranchiseGroup()
            {
                Address = typeAdapter.Adapt<LocationContext.Address>(franchiseInfo.Address),
                Name = franchiseInfo.Name,
                Phones = typeAdapter.Adapt<List<FranchiseGroupPhone>>(franchiseInfo.Phones),
                Code = franchiseInfo.Code,
                CreatedDate = DateTimeOffset.Now
            };

            // Identity must exist before the user is saved, because the group Id is written into
            // the user's FranchiseGroupId attribute.
            franchise.GenerateNewIdentity();

            var user = userLink.Save(new
                                 {
                                     FirstName = franchiseInfo.Name,
                                     LastName = "Administrator",
                                     Email = franchiseInfo.Email,
                                     UidSerie = CodeConst.UidType.FranchiseGroupCode.Code,
                                     UidCode = franchiseInfo.Code,
                                     Roles = new List<string>
                                         {
                                             CodeConst.Role.LoyaltyApplicationFranchiseGroupAdmin.Code
                                         },
                                     ApplicationCode = CodeConst.Application.LoyaltyApplication.Code,
                                     ScopeCode = CodeConst.Scope.Franchise.Code,
                                     StaffRoleCode = CodeConst.StaffRole.FranchiseGroupAdmin.Code,
                                     Attributes = new List<AttributeValueDto>
                                          {
                                              new AttributeValueDto
                                                  {
                                                      ApplyToUser = true,
                                                      AttributeCode = CodeConst.Attribute.FranchiseGroupId.Code,
                                                      Value = franchise.Id.ToString()
                                                  }
                                          }
                                 });

            // Links the group back to its user; ModifyFranchiseGroup later loads the user through
            // this Id.
            franchise.UserId = user.Id;

            return franchise;
        }

        /// <summary>
        /// Builds a franchise staff record and its user, and adds the record to the view without
        /// committing; AddFranchiseStaff performs the commit.
        /// </summary>
        public FranchiseStaff NewFranchiseStaff(FranchiseStaffSaveDto franchiseStaffInfo, IUserManagementApplicationService userManagementSvc)
        {
            // An active record (DeactivatedDate null) with the same uid code and serie blocks
            // creation in any franchise group, not only this one. The comparison ignores letter
            // case.
            if (ViewFranchiseStaff.Exists(SpecFranchiseStaffPrevious(franchiseStaffInfo.Staff.Person.UidCode, franchiseStaffInfo.Staff.Person.UidSerie)))
            {
                throw new BusinessRulesException(BusinessRulesCode.FranchiseStaffPrevious.Message, BusinessRulesCode.FranchiseStaffPrevious.Code);
            }

            // UserLink gets the format "FS{0}{1}" with the first four characters of the group
            // Guid's string form and the person's UidSerie. Example: a group Id starting
            // "1a2b3c4d" yields "1a2b" as the first value.
            var userLink = new UserLink(userManagementSvc, "FS{0}{1}", franchiseStaffInfo.FranchiseGroupId.ToString().Substring(0, 4), franchiseStaffInfo.Staff.Person.UidSerie);

            if (userLink.EvalIfActivated())
            {
                throw new BusinessRulesException(BusinessRulesCode.UserExists.Message, BusinessRulesCode.UserExists.Code);
            }

            var staffService = new StaffService(context);

            // An existing staff entry is reused or a new one is created for the person, and its Id
            // and Person are used below.
            var staff = staffService.GetOrNewStaff(franchiseStaffInfo.Staff);

            var newFranchiseStaff = new FranchiseStaff
                                        {
                                            CreatedDate = DateTimeOffset.Now,
                                            FranchiseGroup =
                                                GetFranchiseGroup(franchiseStaffInfo.FranchiseGroupId),
                                            FranchiseGroupId = franchiseStaffInfo.FranchiseGroupId,
                                            Staff = staff,
                                            StaffId = staff.Id,
                                            StaffRoleCode = franchiseStaffInfo.StaffRoleCode
                                        };

            // Identity must exist before the user is saved, because the new Id goes into the
            // FranchiseStaffId attribute.
            newFranchiseStaff.GenerateNewIdentity();

            // The user attributes store the scope, person, staff type, franchise staff, group and
            // staff ids, so each linked record can be found from the user.
            var user = userLink.Save(new
                            {
                            FirstName = franchiseStaffInfo.Staff.Person.FirstName,
                            LastName = franchiseStaffInfo.Staff.Person.LastName,
                            Email = franchiseStaffInfo.Staff.Person.Email,
                            UidCode = franchiseStaffInfo.Staff.Person.UidCode,
                            UidSerie = franchiseStaffInfo.Staff.Person.UidSerie,
                            Roles = franchiseStaffInfo.Roles,
                            ScopeCode = CodeConst.Scope.Franchise.Code,
                            StaffRoleCode = franchiseStaffInfo.StaffRoleCode,
                            Attributes = new List<AttributeValueDto>
                                        {
                                            new AttributeValueDto
                                                {
                                                    ApplyToUser = true,
                                                    AttributeCode = CodeConst.Attribute.Scope.Code,
                                                    Value = CodeConst.Scope.Franchise.Code
                                                },
                                            new AttributeValueDto
                                                {
                                                    ApplyToUser = true,
                                                    AttributeCode = CodeConst.Attribute.PersonId.Code,
                                                    Value = staff.Person.Id.ToString()
                                                },
                                            new AttributeValueDto
                                                {
                                                    ApplyToUser = true,
                                                    AttributeCode = CodeConst.Attribute.StaffType.Code,
                                                    Value = CodeConst.StaffType.FranchiseStaff.Code
                                                },
                                            new AttributeValueDto
                                                {
                                                    ApplyToUser = true,
                                                    AttributeCode = CodeConst.Attribute.FranchiseStaffId.Code,
                                                    Value = newFranchiseStaff.Id.ToString()
                                                },
                                            new AttributeValueDto
                                                {
                                                    ApplyToUser = true,
                                                    AttributeCode = CodeConst.Attribute.FranchiseGroupId.Code,
                                                    Value = franchiseStaffInfo.FranchiseGroupId.ToString()
                                                },
                                            new AttributeValueDto
                                                {
                                                    ApplyToUser = true,
                                                    AttributeCode = CodeConst.Attribute.StaffId.Code,
                                                    Value = staff.Id.ToString()
                                                }
                                        }
                            });

            newFranchiseStaff.UserId = user.Id;

            // Added here so the caller only has to call ApplyChanges.
            ViewFranchiseStaff.Add(newFranchiseStaff);

            return newFranchiseStaff;
        }
        #endregion

        #region Other Querys
        /// <summary>
        /// Returns every branch office with no filter or paging.
        /// </summary>
        public IEnumerable<BranchOffice> GetAllBranchOffice()
        {
            return ViewBranchOffice.GetAll();
        }

        #endregion

        #region Spec Helpers

        /// <summary>
        /// Starts from a TrueSpecification, so a null filter or an unrecognised Spec name matches
        /// every group. Only one filter is applied.
        /// </summary>
        private static Specification<FranchiseGroup> GetFranchiseGroupSpecification(FilterInfo filterInfo)
        {
            Specification<FranchiseGroup> spec = new TrueSpecification<FranchiseGroup>();
            
            if (filterInfo != null)
            {
                if (filterInfo.Spec.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                {
                    spec &= SpecFranchiseGroupFilterByName(filterInfo.Value);
                }

                if (filterInfo.Spec.Equals("Code", StringComparison.InvariantCultureIgnoreCase))
                {
                    spec &= SpecFranchiseGroupFilterByCode(filterInfo.Value);
                }

                if (filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                {
                    spec &= SpecFranchiseGroupFilterFullSearch(filterInfo.Value);
                }
            }

            return spec;
        }

        /// <summary>
        /// The group restriction is always the base, and only "FullSearch" can narrow it further.
        /// </summary>
        private static Specification<FranchiseStaff> GetFranchiseStaffSpecification(Guid franchiseGroupId, FilterInfo filterInfo)
        {
            var spec = SpecFranchiseStaffByFranchise(franchiseGroupId);

            if (filterInfo != null)
            {
                if (filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                {
                    spec &= SpecFranchiseStaffByFullSearch(filterInfo.Value);
                }
            }

            return spec;
        }

        /// <summary>
        /// Every recognised filter in the collection is ANDed onto the result. A "FranchiseGroup"
        /// value goes through Guid.Parse, which throws FormatException on text that is not a Guid.
        /// </summary>
        private static Specification<BranchOffice> GetBranchOfficeSpecification(IEnumerable<FilterInfo> filterInfo)
        {
            Specification<BranchOffice> spec = new TrueSpecification<BranchOffice>();

            if (filterInfo != null)
            {
                foreach (var filter in filterInfo)
                {
                    if (filter.Spec.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                    {
                        spec &= SpecBranchOfficeFilterByName(filter.Value);
                    }

                    if (filter.Spec.Equals("FranchiseGroup", StringComparison.InvariantCultureIgnoreCase))
                    {
                        spec &= SpecBranchOfficeByFranchiseGroup(Guid.Parse(filter.Value));
                    }
                }
            }

            return spec;
        }

        /// <summary>
        /// Both sides are lower-cased, so this is a case-insensitive substring match.
        /// </summary>
        private static Specification<BranchOffice> SpecBranchOfficeFilterByName(string value)
        {
            return new DirectSpecification<BranchOffice>(c => c.Name.ToLower().Contains(value.ToLower()));
        }
        
        /// <summary>
        /// Matches when the value occurs, ignoring case, in the last name, the first name or the
        /// uid serie. The uid code is not searched.
        /// </summary>
        private static Specification<FranchiseStaff> SpecFranchiseStaffByFullSearch(string value)
        {
            Specification<FranchiseStaff> spec = new DirectSpecification<FranchiseStaff>(s => s.Staff.Person.LastName.ToLower().Contains(value.ToLower()));

            spec |= new DirectSpecification<FranchiseStaff>(s => s.Staff.Person.FirstName.ToLower().Contains(value.ToLower()));

            spec |= new DirectSpecification<FranchiseStaff>(s => s.Staff.Person.UidSerie.ToLower().Contains(value.ToLower()));

            return spec;
        }        

        private static Specification<BranchOffice> SpecBranchOfficeByFranchiseGroup(Guid franchiseGroupId)
        {
            return new DirectSpecification<BranchOffice>(c => c.FranchiseGroupId.Equals(franchiseGroupId));
        }

        private static Specification<FranchiseStaff> SpecFranchiseStaffByFranchise(Guid franchiseGroupId)
        {
            return new DirectSpecification<FranchiseStaff>(c => c.FranchiseGroupId.Equals(franchiseGroupId));
        }

        private static Specification<FranchiseGroup> SpecFranchiseGroupFilterByName(string value)
        {
            return new DirectSpecification<FranchiseGroup>(c => c.Name.ToLower().Contains(value.ToLower()));
        }

        /// <summary>
        /// Only records that are not deactivated count, so a deactivated staff member can be
        /// created again with the same uid.
        /// </summary>
        private static Specification<FranchiseStaff> SpecFranchiseStaffPrevious(string uidCode, string uidSerie)
        {
            return new DirectSpecification<FranchiseStaff>(
                                                            r =>
                                                                r.Staff.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase) &&
                                                                r.Staff.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase) && 
                                                                r.DeactivatedDate == null);
        }

        private static Specification<FranchiseStaff> SpecExistingFranchiseStaff(string uidCode, string uidSerie)
        {
            return new DirectSpecification<FranchiseStaff>(
                                                            r =>
                                                                r.Staff.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase) &&
                                                                r.Staff.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Used both for lookup by code and for the "Code" filter, so both are exact and
        /// case-insensitive.
        /// </summary>
        private static Specification<FranchiseGroup> SpecFranchiseGroupFilterByCode(string code)
        {
            return new DirectSpecification<FranchiseGroup>(c => c.Code.Equals(code, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Case-insensitive substring match on name OR code. Example: "nor" matches a group named
        /// "North" or one coded "NOR1".
        /// </summary>
        private static Specification<FranchiseGroup> SpecFranchiseGroupFilterFullSearch(string value)
        {
            Specification<FranchiseGroup> spec = new DirectSpecification<FranchiseGroup>(f => f.Name.ToLower().Contains(value.ToLower()));

            spec |= new DirectSpecification<FranchiseGroup>(s => s.Code.ToLower().Contains(value.ToLower()));

            return spec;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rejects a duplicate code first, so identity, date and log are only set on an office that
        /// will be added.
        /// </summary>
        private BranchOffice NewBranchOffice(BranchOffice branchOffice)
        {
            if (EvalExistsBranchOffice(branchOffice.Code))
            {
                throw BusinessRulesCode.DuplicateCode.NewBusinessException();
            }

            branchOffice.GenerateNewIdentity();

            branchOffice.CreatedDate = DateTimeOffset.Now;

            // The points log is replaced by one creation entry with zero points, dated with the
            // same timestamp as CreatedDate.
            branchOffice.PointsLog = new List<BranchOfficePointsLog>
                {
                    new BranchOfficePointsLog
                    {
                        EventTypeCode = CodeConst.EventType.NewBranchOffice.Code,
                        Points = 0,
                        LogDate = branchOffice.CreatedDate,
                        Note = CodeConst.EventType.NewBranchOffice.Description
                    }
                };

            return branchOffice;
        }

        /// <summary>
        /// Reconciles stored phones with the request in three passes. Stored phones missing from
        /// the request are removed, matched ones are updated, and request phones with Id 0 are
        /// added. Request phones with a non-zero Id not found on the group are ignored. Example:
        /// stored {5,7} and request {5,0} update 5, add one phone and remove 7.
        /// </summary>
        private void MergeFranchiseGroupPhone(FranchiseGroupDto franchiseInfo, FranchiseGroup franchiseGroup)
        {
            var typeAdapter = TypeAdapterFactory.CreateTypeAdapter();

            var deletePhones = new List<int>();

            foreach (var phone in franchiseGroup.Phones)
            {
                var phoneInfo = franchiseInfo.Phones.FirstOrDefault(r => r.Id == phone.Id);

                if (phoneInfo == null)
                {
                    deletePhones.Add(phone.Id);

                    continue;
                }

                typeAdapter.Adapt(phoneInfo, phone);

                ViewFranchiseGroupPhone.Modify(phone);


            }

            // Id 0 marks a phone not yet stored; each new phone is tied to the group by setting
            // its FranchiseGroupId.
            foreach (var phone in 
                                from phone in franchiseInfo.Phones where phone.Id == 0 
                                select typeAdapter.Adapt<FranchiseGroupPhone>(phone))
            {
                phone.FranchiseGroupId = franchiseGroup.Id;
                
                ViewFranchiseGroupPhone.Add(phone);
            }

            // Removals run only after the loop over franchiseGroup.Phones has finished.
            foreach (var id in deletePhones)
            {
                ViewFranchiseGroupPhone.Remove(id);
            }
        }

        /// <summary>
        /// Same three-pass reconciliation as MergeFranchiseGroupPhone, applied to branch office
        /// phones tied by BranchOfficeId.
        /// </summary>
        private void MergeBranchOfficePhone(BranchOfficeDto branchOfficeInfo, BranchOffice branchOffice)
        {
            var typeAdapter = TypeAdapterFactory.CreateTypeAdapter();

            var deletePhones = new List<int>();

            foreach (var phone in branchOffice.Phones)
            {
                var phoneInfo = branchOfficeInfo.Phones.FirstOrDefault(r => r.Id == phone.Id);

                if (phoneInfo == null)
                {
                    deletePhones.Add(phone.Id);

                    continue;
                }

                typeAdapter.Adapt(phoneInfo, phone);

                ViewBranchOfficePhone.Modify(phone);
            }

            foreach (var phone in
                                from phone in branchOfficeInfo.Phones where phone.Id == 0 
                                select typeAdapter.Adapt<BranchOfficePhone>(phone))
            {
                phone.BranchOfficeId = branchOffice.Id;

                ViewBranchOfficePhone.Add(phone);
            }

            foreach (var id in deletePhones)
            {
                ViewBranchOfficePhone.Remove(id);
            }
        }

        /// <summary>
        /// With no Id, the nullable Equals against the found Id is false, so any match counts as
        /// existing. With an Id, a match on that same group is ignored. Example: code "X" owned by
        /// group G returns false for G and true for any other Id.
        /// </summary>
        private bool EvalExistsFranchiseGroup(string code, Guid? franchiseGroupId = null)
        {
            var franchiseFound = GetFranchiseGroup(code);

            return franchiseFound != null && !franchiseGroupId.Equals(franchiseFound.Id);
        }

        /// <summary>
        /// Same rule as EvalExistsFranchiseGroup: a null Id treats any office with the code as a
        /// duplicate, while passing the office's own Id excludes it.
        /// </summary>
        private bool EvalExistsBranchOffice(string code, Guid? branchOfficeId = null)
        {
            BranchOffice found = GetBranchOffice(code);

            return found != null && !branchOfficeId.Equals(found.Id);
        }

        #endregion
    }
}
