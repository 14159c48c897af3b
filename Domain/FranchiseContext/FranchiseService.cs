/*
 * Manages franchise groups, their staff, branch offices and the records that allow manual exchange
 * at a branch office, all through one shared data context. Public and internal entry points such
 * as Add, Modify, Activate, Deactivate and Migrate call a private builder or updater. That helper
 * trims input, checks business rules and throws business exceptions; the entry point then saves
 * with ApplyChanges. Creating a group or staff member also registers a user in the user management
 * service, with attributes that carry the new entity's id. Paged queries and counts share one set
 * of specification builders, so a filter gives the same rows in both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using VallaLio.Business.Membership.Service.BaseDto;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Domain.PhoneContext;
using VallaLio.Solution.SmartLoyalty.Domain.StaffContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.FranchiseContext;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Seed.NLayer.ExceptionHandling;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
	internal class FranchiseService
	{
		/// <summary>
		/// This context is the only store the class reads and writes. StaffService and
		/// LocationService are built on the same instance, so their work goes into this same
		/// context.
		/// </summary>
		private readonly IDataContext context;

		internal FranchiseService(IDataContext context)
		{
			this.context = context;
		}

		/// <summary>
		/// Each view property asks the context for a fresh view on every access instead of caching
		/// one, so every view always works against the current context.
		/// </summary>
		private IDataView<FranchiseGroup, Guid> ViewFranchiseGroup
		{
			get { return this.context.GetView<FranchiseGroup, Guid>(); }
		}

		private IDataView<FranchiseGroupPhone, Int32> ViewFranchiseGroupPhone
		{
			get { return this.context.GetView<FranchiseGroupPhone, Int32>(); }
		}

		private IDataView<BranchOfficePhone, Int32> ViewBranchOfficePhone
		{
			get { return this.context.GetView<BranchOfficePhone, Int32>(); }
		}

		private IDataView<BranchOffice, Guid> ViewBranchOffice
		{
			get { return this.context.GetView<BranchOffice, Guid>(); }
		}

		private IDataView<FranchiseStaff, Guid> ViewFranchiseStaff
		{
			get { return this.context.GetView<FranchiseStaff, Guid>(); }
		}

		private IDataView<Customer, Guid> ViewCustomer
		{
			get { return this.context.GetView<Customer, Guid>(); }
		}

		private IDataView<ManualExchangeEnabled, Int32> ViewManualExchangeEnabled
		{
			get { return this.context.GetView<ManualExchangeEnabled, Int32>(); }
		}

		/// <summary>
		/// Returns true only when, after saving, the branch office has an activation date and no
		/// deactivation date.
		/// </summary>
		public Boolean ActivateBranchOffice(BranchOfficeDto branchOfficeInfo)
		{
			// If the request has no ActivatedDate, EnableBranchOffice returns the office
			// unchanged. Because it already threw for an active office, the result here is then
			// false. Example: a deactivated office plus a request with no date returns false.
			var branchOfficeActivated = this.EnableBranchOffice(branchOfficeInfo);
			this.context.ApplyChanges();
			return branchOfficeActivated.ActivatedDate.HasValue && !branchOfficeActivated.DeactivatedDate.HasValue;
		}

		/// <summary>
		/// NewFranchiseGroup has already created the administrator user in the user management
		/// service, so that user exists before this ApplyChanges runs.
		/// </summary>
		internal FranchiseGroup AddFranchiseGroup(FranchiseGroupSaveDto franchiseInfo, IUserManagementApplicationService userManagementSvc)
		{
			var result = this.NewFranchiseGroup(franchiseInfo, userManagementSvc);
			this.ViewFranchiseGroup.Add(result);
			this.context.ApplyChanges();
			return result;
		}

		/// <summary>
		/// NewFranchiseStaff adds the entity to its view itself, so this method only has to apply
		/// changes.
		/// </summary>
		internal FranchiseStaff AddFranchiseStaff(FranchiseStaffSaveDto franchiseStaffInfo, IUserManagementApplicationService userManagementSvc)
		{
			var franchiseStaff = this.NewFranchiseStaff(franchiseStaffInfo, userManagementSvc);
			this.context.ApplyChanges();
			return franchiseStaff;
		}

		/// <summary>
		/// Checks that the office exists and belongs to the given group, throwing
		/// BranchOfficeNotExists or BranchOfficeNotForFranchise otherwise. Only the two Guid
		/// arguments take part in the checks.
		/// </summary>
		internal BranchOffice ValidateBranchOffice(Guid branchOfficeId, string branchOfficeCode, Guid franchiseGroupId, string franchiseGroupCode)
		{
			BranchOffice branchOffice = this.GetBranchOffice(branchOfficeId);
			if (branchOffice == null)
			{
				throw BusinessRulesCode.BranchOfficeNotExists.NewBusinessException();
			}
			if (!branchOffice.FranchiseGroupId.Equals(franchiseGroupId))
			{
				throw BusinessRulesCode.BranchOfficeNotForFranchise.NewBusinessException();
			}
			return branchOffice;
		}

		internal BranchOffice AddBranchOffice(BranchOfficeDto branchOfficeInfo)
		{
			var branchOffice = this.NewBranchOffice(branchOfficeInfo);
			this.ViewBranchOffice.Add(branchOffice);
			this.context.ApplyChanges();

			return branchOffice;
		}

		/// <summary>
		/// NewManualExchangeEnabled may first deactivate the branch office's current record, and
		/// that deactivation is saved on its own. The new record is then added and saved here, so
		/// the two steps are stored in two separate ApplyChanges calls.
		/// </summary>
		internal ManualExchangeEnabled AddManualExchangeEnabled(ManualExchangeEnabledDto manualExchangeEnabledInfo)
		{
			var manualExchangeEnabled = this.NewManualExchangeEnabled(manualExchangeEnabledInfo);
			this.ViewManualExchangeEnabled.Add(manualExchangeEnabled);
			this.context.ApplyChanges();
			return manualExchangeEnabled;
		}

		/// <summary>
		/// Only the foreign key is changed; the FranchiseGroup navigation property on the entity is
		/// not reassigned.
		/// </summary>
		internal BranchOffice MigrateBranchOfficeToFranchiseGroup(MigrateBranchOfficeDto branchOfficeInfo)
		{
			BranchOffice branchOffice = this.ChangeBranchOfficeFranchiseGroup(branchOfficeInfo);
			this.ViewBranchOffice.Modify(branchOffice);
			this.context.ApplyChanges();
			return branchOffice;
		}

		internal FranchiseGroup ModifyFranchiseGroup(FranchiseGroupSaveDto franchiseInfo, IUserManagementApplicationService userManagementApplicationSvc)
		{
			var result = this.UpdateFranchiseGroup(franchiseInfo, userManagementApplicationSvc);
			this.ViewFranchiseGroup.Modify(result);
			this.context.ApplyChanges();
			return result;
		}

		internal FranchiseStaff ModifyFranchiseStaff(FranchiseStaffSaveDto franchiseStaffInfo, IUserManagementApplicationService userManagementSvc)
		{
			var result = this.UpdateFranchiseStaff(franchiseStaffInfo, userManagementSvc);
			this.ViewFranchiseStaff.Modify(result);
			this.context.ApplyChanges();
			return result;
		}

		/// <summary>
		/// DisableBranchOffice either throws or sets DeactivatedDate to the current time, so a call
		/// that returns always returns true.
		/// </summary>
		internal bool DeactivateBranchOffice(BranchOfficeDto branchOfficeInfo)
		{
			var branchOfficeDeactivated = this.DisableBranchOffice(branchOfficeInfo);
			this.context.ApplyChanges();
			return branchOfficeDeactivated.DeactivatedDate.HasValue;
		}

		internal BranchOffice ModifyBranchOffice(BranchOfficeDto branchOfficeInfo)
		{
			BranchOffice branchOffice = this.UpdateBranchOffice(branchOfficeInfo);
			this.ViewBranchOffice.Modify(branchOffice);
			this.context.ApplyChanges();
			return branchOffice;
		}

		/// <summary>
		/// There is no ApplyChanges here because DisableManualExchangeEnabled saves the change
		/// itself.
		/// </summary>
		internal Boolean DeactivateManualExchangeEnabled(ManualExchangeEnabledDto manualExchangeEnabledInfo)
		{
			var manualExchangeDeactivated = this.DisableManualExchangeEnabled(manualExchangeEnabledInfo);
			return manualExchangeDeactivated.DeactivatedDate.HasValue;
		}

		internal FranchiseGroup GetFranchiseGroup(Guid id)
		{
			return ViewFranchiseGroup.Get(id);
		}

		/// <summary>
		/// Matches the code ignoring case, so "ab01" finds a group stored as "AB01". If several
		/// groups match, the first one the query yields is returned.
		/// </summary>
		internal FranchiseGroup GetFranchiseGroup(string code)
		{
			return ViewFranchiseGroup.Query(SpecFranchiseGroupFilterByCode(code)).FirstOrDefault();
		}

		internal FranchiseStaff GetFranchiseStaff(Guid id)
		{
			return ViewFranchiseStaff.Get(id);
		}

		/// <summary>
		/// An office counts as enabled when it has an activation date and no deactivation date. A
		/// missing office gives false, because the null-conditional access yields null for
		/// ActivatedDate. A future activation date also counts as enabled, since only null is
		/// tested.
		/// </summary>
		internal Boolean IsEnabledBranchOffice(Guid branchOfficeId)
		{
			var branchOffice = this.GetBranchOffice(branchOfficeId);
			return branchOffice?.ActivatedDate != null && branchOffice?.DeactivatedDate == null;
		}

		/// <summary>
		/// Reads the same entity by id as GetFranchiseStaff(Guid).
		/// </summary>
		internal FranchiseStaff GetFranchiseStaffCustomerInfo(Guid id)
		{
			return ViewFranchiseStaff.Get(id);
		}

		/// <summary>
		/// Matches both uid parts ignoring case and includes deactivated records. The
		/// SpecFranchiseStaffPrevious check used on creation considers only active ones.
		/// </summary>
		internal FranchiseStaff GetFranchiseStaff(string uidCode, string uidSerie)
		{
			return ViewFranchiseStaff.Query(SpecExistingFranchiseStaff(uidCode, uidSerie)).FirstOrDefault();
		}

		internal BranchOffice GetBranchOffice(Guid id)
		{
			return ViewBranchOffice.Get(id);
		}

		/// <summary>
		/// Finds the office by code ignoring case. EvalExistsBranchOffice uses it to keep codes
		/// unique regardless of case.
		/// </summary>
		internal BranchOffice GetBranchOffice(string code)
		{
			return ViewBranchOffice
				.Query(b => b.Code.Equals(code, StringComparison.InvariantCultureIgnoreCase))
				.FirstOrDefault();
		}

		/// <summary>
		/// Returns the newest record for the office by CreatedDate, whether or not it has been
		/// deactivated, or null if the office has none.
		/// </summary>
		internal ManualExchangeEnabled GetManualExchangeEnabled(Guid branchOfficeId)
		{
			return ViewManualExchangeEnabled
				.Query(me => me.BranchOfficeId.Equals(branchOfficeId))
				.OrderByDescending(m => m.CreatedDate)
				.FirstOrDefault();
		}

		/// <summary>
		/// Only the newest record is considered. If it is deactivated, the result is null even when
		/// an older record is still active.
		/// </summary>
		internal Nullable<DateTimeOffset> GetBranchOfficeManualExchangeValidToDate(Guid branchOfficeId)
		{
			var manualExchangeEnabled = ViewManualExchangeEnabled
				.Query(me => me.BranchOfficeId.Equals(branchOfficeId))
				.OrderByDescending(m => m.CreatedDate)
				.FirstOrDefault();
			return manualExchangeEnabled != null && manualExchangeEnabled.DeactivatedDate == null
					? (DateTimeOffset?)manualExchangeEnabled.ValidToDate
					: null;
		}

		/// <summary>
		/// Each sort entry whose field matches a known name adds one ordering, in the order given,
		/// and unknown fields are skipped. Example: ["Code", "Foo", "Name"] orders by Code then
		/// Name. sortInfo must not be null, because the loop enumerates it directly.
		/// </summary>
		internal IEnumerable<FranchiseGroup> QueryFranchiseGroup(int pageIndex, int pageSize, IEnumerable<SortInfo> sortInfo, FilterInfo filterInfo = null)
		{
			var orderBy = new List<IOrderByExpression<FranchiseGroup>>();
			foreach (var sort in sortInfo)
			{
				if (sort.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<FranchiseGroup, String>(pt => pt.Name, sort.Direction));
				if (sort.Field.Equals("Code", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<FranchiseGroup, String>(pt => pt.Code, sort.Direction));
				if (sort.Field.Equals("CreatedDate", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<FranchiseGroup, DateTimeOffset>(pt => pt.CreatedDate, sort.Direction));
			}

			return this.ViewFranchiseGroup.Query(pageIndex, pageSize, orderBy.ToArray(), GetFranchiseGroupSpecification(filterInfo));
		}

		/// <summary>
		/// Address sorts by street and FranchiseGroupName sorts through the navigation property.
		/// The filter builder is shared with CountBranchOffice, so page contents and the total
		/// agree.
		/// </summary>
		internal IEnumerable<BranchOffice> QueryBranchOffice(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, ICollection<FilterInfo> filterInfo)
		{
			var orderBy = new List<IOrderByExpression<BranchOffice>>();
			foreach (var sort in sortInfo)
			{
				if (sort.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<BranchOffice, string>(pt => pt.Name, sort.Direction));
				if (sort.Field.Equals("Address", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<BranchOffice, string>(pt => pt.Address.Street, sort.Direction));
				if (sort.Field.Equals("FranchiseGroupName", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<BranchOffice, string>(pt => pt.FranchiseGroup.Name, sort.Direction));
				if (sort.Field.Equals("ActivatedDate", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<BranchOffice, DateTimeOffset?>(pt => pt.ActivatedDate, sort.Direction));
				if (sort.Field.Equals("DeactivatedDate", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<BranchOffice, DateTimeOffset?>(pt => pt.DeactivatedDate, sort.Direction));
				if (sort.Field.Equals("Code", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<BranchOffice, string>(pt => pt.Code, sort.Direction));
			}

			return this.ViewBranchOffice.Query(pageIndex, pageSize, orderBy.ToArray(), GetBranchOfficeSpecification(filterInfo));
		}

		internal IEnumerable<FranchiseStaff> QueryFranchiseStaff(Guid franchiseGroupId, int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo)
		{
			var orderBy = new List<IOrderByExpression<FranchiseStaff>>();
			foreach (var sort in sortInfo)
			{
				if (sort.Field.Equals("LastName", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<FranchiseStaff, String>(pt => pt.Staff.Person.LastName, sort.Direction));
				if (sort.Field.Equals("FirstName", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<FranchiseStaff, String>(pt => pt.Staff.Person.FirstName, sort.Direction));
				// Uid adds two orderings, code then serie, both with the same direction.
				if (sort.Field.Equals("Uid", StringComparison.InvariantCultureIgnoreCase))
				{
					orderBy.Add(new OrderByExpression<FranchiseStaff, String>(pt => pt.Staff.Person.UidCode, sort.Direction));
					orderBy.Add(new OrderByExpression<FranchiseStaff, String>(pt => pt.Staff.Person.UidSerie, sort.Direction));
				}
				if (sort.Field.Equals("StaffRoleCode", StringComparison.InvariantCultureIgnoreCase))
					orderBy.Add(new OrderByExpression<FranchiseStaff, String>(pt => pt.Staff.GroupStaff.StaffRoleCode, sort.Direction));
			}

			// The specification always limits results to the given franchise group, whatever
			// filter is supplied.
			return ViewFranchiseStaff.Query(pageIndex, pageSize, orderBy.ToArray(), GetFranchiseStaffSpecification(franchiseGroupId, filterInfo));
		}

		/// <summary>
		/// Uses the same specification as QueryFranchiseGroup, so the count matches the unpaged
		/// query.
		/// </summary>
		internal int CountFranchiseGroup(FilterInfo filterInfo)
		{
			return this.ViewFranchiseGroup.Count(GetFranchiseGroupSpecification(filterInfo));
		}

		internal int CountBranchOffice(ICollection<FilterInfo> filterInfo)
		{
			return this.ViewBranchOffice.Count(GetBranchOfficeSpecification(filterInfo));
		}

		internal int CountFranchiseStaff(Guid franchiseGroupId, FilterInfo filterInfo)
		{
			return this.ViewFranchiseStaff.Count(GetFranchiseStaffSpecification(franchiseGroupId, filterInfo));
		}

		/// <summary>
		/// Builds a new group and its administrator user but does not add the group to the view;
		/// AddFranchiseGroup does that.
		/// </summary>
		internal FranchiseGroup NewFranchiseGroup(FranchiseGroupSaveDto franchiseInfo, IUserManagementApplicationService userManagementSvc)
		{
			// Trimming runs first, so the user link, the duplicate check and the adapter all see
			// the normalized code, email and name.
			TrimFranchiseGroup(franchiseInfo);

			// The link is built from a format pattern and the trimmed group code. It is used to
			// detect an already activated user and later to save the administrator user.
			var userLink = new UserLink(
				userManagementSvc,
				"FA{0}",
				franchiseInfo.Code);

			if (userLink.EvalIfActivated())
			{
				throw new BusinessRulesException(BusinessRulesCode.UserExists.Message, BusinessRulesCode.UserExists.Code);
			}

			// The check ignores case, so codes "ab01" and "AB01" collide.
			if (EvalExistsFranchiseGroup(franchiseInfo.Code))
			{
				throw BusinessRulesCode.DuplicateCode.NewBusinessException();
			}

			var result = FranchiseAdapter.AdaptToFranchiseGroup(franchiseInfo);
			result.CreatedDate = DateTimeOffset.UtcNow;
			// The identity must exist before the user is saved, because the user's
			// FranchiseGroupId attribute below is filled from result.Id.
			result.GenerateNewIdentity();

			// The user is stored in the user management service immediately, before any local
			// ApplyChanges. The group code is used as the uid serie and the group-code uid type as
			// the uid code.
			var user = userLink.Save(
				franchiseInfo.Name,
				"Administrator",
				franchiseInfo.Email,
				CodeConst.UidType.FranchiseGroupCode.Code,
				franchiseInfo.Code,
				new List<string> { CodeConst.Role.SmartLoyaltyFranchiseGroupAdmin.Code },
				CodeConst.Application.SmartLoyalty.Code,
				CodeConst.Scope.Franchise.Code,
				CodeConst.StaffRole.FranchiseGroupAdmin.Code,
				new List<AttributeValueDto>()
				{
					new AttributeValueDto()
					{
						ApplyToUser = true,
						AttributeCode = CodeConst.Attribute.FranchiseGroupId.Code,
						Value = result.Id.ToString()
					}
				});

			// Links the group to its administrator user; UpdateFranchiseGroup later loads the user
			// through this id.
			result.UserId = user.Id;

			return result;
		}

		/// <summary>
		/// Adds the new staff entity to its view without applying changes; the caller saves. It
		/// also stores a new user in the user management service.
		/// </summary>
		internal FranchiseStaff NewFranchiseStaff(FranchiseStaffSaveDto franchiseStaffInfo, IUserManagementApplicationService userManagementSvc)
		{
			// Finds active (not deactivated) staff records for the same person uid in any group.
			// This check runs on the input as received, before TrimFranchiseStaff.
			var previousFranchiseStaffs = this.ViewFranchiseStaff.Query(SpecFranchiseStaffPrevious(franchiseStaffInfo.Staff.Person.UidCode, franchiseStaffInfo.Staff.Person.UidSerie)).ToList();
			if ((previousFranchiseStaffs.Any()))
			{
				// The person may be active staff in other groups, but not twice in the same group.
				// SingleOrDefault throws InvalidOperationException if more than one active record
				// already exists for this group.
				var previousFranchiseStaff = previousFranchiseStaffs.SingleOrDefault(fs => fs.FranchiseGroupId.Equals(franchiseStaffInfo.FranchiseGroupId));
				if (previousFranchiseStaff != null)
				{
					throw new BusinessRulesException(BusinessRulesCode.FranchiseStaffPrevious.Message, BusinessRulesCode.FranchiseStaffPrevious.Code);
				}
			}

			TrimFranchiseStaff(franchiseStaffInfo);

			// Uses the first four characters of the group Guid's string form plus the person's uid
			// serie. Example: a group id beginning "3f2a" and serie "123" give the arguments
			// "3f2a" and "123".
			var userLink = new UserLink(
				userManagementSvc,
				"FS{0}{1}",
				franchiseStaffInfo.FranchiseGroupId.ToString().Substring(0,4),
				franchiseStaffInfo.Staff.Person.UidSerie);

			if (userLink.EvalIfActivated())
			{
				throw new BusinessRulesException(BusinessRulesCode.UserExists.Message, BusinessRulesCode.UserExists.Code);
			}

			// Returns an existing staff for the person data or builds a new one. The customer
			// lookup below then uses the person id it carries.
			var staffService = new StaffService(this.context);
			var staff = staffService.GetOrNewStaff(franchiseStaffInfo.Staff);

			// Customers are looked up by person id. When the person is already a customer, the
			// staff data must match the customer's basic data, or StaffCustomerModifyNotAllowed is
			// thrown.
			var currentCustomer = this.ViewCustomer.Get(staff.Person.Id);
			if (currentCustomer != null && !this.VerifyCustomerBasicData(currentCustomer, franchiseStaffInfo))
			{
				throw BusinessRulesCode.StaffCustomerModifyNotAllowed.NewBusinessException();
			}

			var franchiseStaff = new FranchiseStaff
				{
					CreatedDate = DateTimeOffset.UtcNow,
					FranchiseGroup = this.GetFranchiseGroup(franchiseStaffInfo.FranchiseGroupId),
					FranchiseGroupId = franchiseStaffInfo.FranchiseGroupId,
					Staff = staff,
					StaffId = staff.Id,
					StaffRoleCode = franchiseStaffInfo.StaffRoleCode
				};
			// Generated before the user is saved, because the FranchiseStaffId attribute below
			// needs this id.
			franchiseStaff.GenerateNewIdentity();


			// The roles come from the request, unlike the group administrator whose role is fixed.
			// The attributes record scope, person, staff type, staff row, group and staff ids so
			// they can be read later from the user.
			var user = userLink.Save(
				franchiseStaffInfo.Staff.Person.FirstName,
				franchiseStaffInfo.Staff.Person.LastName,
				franchiseStaffInfo.Staff.Person.Email,
				franchiseStaffInfo.Staff.Person.UidCode,
				franchiseStaffInfo.Staff.Person.UidSerie,
				franchiseStaffInfo.Roles,
				CodeConst.Scope.Franchise.Code,
				franchiseStaffInfo.StaffRoleCode,
				new List<AttributeValueDto>()
				{
					new AttributeValueDto()
					{
						ApplyToUser = true,
						AttributeCode = CodeConst.Attribute.Scope.Code,
						Value = CodeConst.Scope.Franchise.Code
					},
					new AttributeValueDto()
					{
						ApplyToUser = true,
						AttributeCode = CodeConst.Attribute.PersonId.Code,
						Value = staff.Person.Id.ToString()
					},
					new AttributeValueDto()
					{
						ApplyToUser = true,
						AttributeCode = CodeConst.Attribute.StaffType.Code,
						Value = CodeConst.StaffType.FranchiseStaff.Code
					},
					new AttributeValueDto()
					{
						ApplyToUser = true,
						AttributeCode = CodeConst.Attribute.FranchiseStaffId.Code,
						Value = franchiseStaff.Id.ToString()
					},
					new AttributeValueDto
					{
						ApplyToUser = true,
						AttributeCode = CodeConst.Attribute.FranchiseGroupId.Code,
						Value = franchiseStaffInfo.FranchiseGroupId.ToString()
					},  
					new AttributeValueDto()
					{
						ApplyToUser = true,
						AttributeCode = CodeConst.Attribute.StaffId.Code,
						Value = staff.Id.ToString()
					}
				});

			franchiseStaff.UserId = user.Id;

			// Added only after the user exists, so the UserId link is set on the entity before it
			// is tracked.
			this.ViewFranchiseStaff.Add(franchiseStaff);

			return franchiseStaff;
		}

		internal IEnumerable<BranchOffice> GetAllBranchOffice()
		{
			return this.ViewBranchOffice.GetAll();
		}

		internal IEnumerable<FranchiseGroup> GetAllFranchiseGroup()
		{
			return this.ViewFranchiseGroup.GetAll();
		}

		/// <summary>
		/// Starts from a specification that matches every group and narrows it by at most one
		/// filter. Only Name, Code and FullSearch are recognized; any other Spec, or a null filter,
		/// returns all groups.
		/// </summary>
		private static Specification<FranchiseGroup> GetFranchiseGroupSpecification(FilterInfo filterInfo)
		{
			Specification<FranchiseGroup> result = new TrueSpecification<FranchiseGroup>();
			if (filterInfo != null)
			{
				if (filterInfo.Spec.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
				{
					result &= SpecFranchiseGroupFilterByName(filterInfo.Value);
				}

				if (filterInfo.Spec.Equals("Code", StringComparison.InvariantCultureIgnoreCase))
				{
					result &= SpecFranchiseGroupFilterByCode(filterInfo.Value);
				}

				if (filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
				{
					result &= SpecFranchiseGroupFilterFullSearch(filterInfo.Value);
				}
			}

			return result;
		}

		/// <summary>
		/// The group restriction is always applied; FullSearch is the only filter that narrows it
		/// further.
		/// </summary>
		private static Specification<FranchiseStaff> GetFranchiseStaffSpecification(Guid franchiseGroupId, FilterInfo filterInfo)
		{
			Specification<FranchiseStaff> result = SpecFranchiseStaffByFranchise(franchiseGroupId);

			if (filterInfo != null && filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
			{
				result &= SpecFranchiseStaffByFullSearch(filterInfo.Value);
			}

			return result;
		}

		/// <summary>
		/// Every recognized filter is ANDed in. Example: Name "north" plus Activated gives active
		/// offices whose name contains "north". Unknown Spec values are ignored.
		/// </summary>
		private static Specification<BranchOffice> GetBranchOfficeSpecification(IEnumerable<FilterInfo> filterInfo)
		{
			Specification<BranchOffice> result = new TrueSpecification<BranchOffice>();
			if (filterInfo != null)
			{
				foreach (var filter in filterInfo)
				{
					if (filter.Spec.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
					{
						result &= SpecBranchOfficeFilterByName(filter.Value);
					}
					if (filter.Spec.Equals("FranchiseGroup", StringComparison.InvariantCultureIgnoreCase))
					{
						// Guid.Parse throws FormatException when the value is not a valid Guid.
						result &= SpecBranchOfficeByFranchiseGroup(Guid.Parse(filter.Value));
					}
					if (filter.Spec.Equals("Location", StringComparison.InvariantCultureIgnoreCase))
					{
						result &= SpecBranchOfficeFilterByLocation(filter.Value);
					}
					if (filter.Spec.Equals("Activated", StringComparison.InvariantCultureIgnoreCase))
					{
						result &= SpecBranchOfficeFilterByActivated();
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Offices without an address never match.
		/// </summary>
		private static Specification<BranchOffice> SpecBranchOfficeFilterByLocation(string value)
		{
			int valueConverted;
			// A value that does not parse leaves valueConverted at 0. Example: "abc" filters on
			// LocationId == 0 instead of failing.
			int.TryParse(value, out valueConverted);
			return new DirectSpecification<BranchOffice>(c => c.Address != null && c.Address.LocationId == valueConverted);
		}

		private static Specification<BranchOffice> SpecBranchOfficeFilterByActivated()
		{
			return new DirectSpecification<BranchOffice>(c => c.ActivatedDate != null && c.DeactivatedDate == null);
		}

		private static Specification<BranchOffice> SpecBranchOfficeFilterByName(string value)
		{
			return new DirectSpecification<BranchOffice>(c => c.Name.ToLower().Contains(value.ToLower()));
		}

		/// <summary>
		/// Substring match ignoring case on last name, first name or uid serie, combined with OR.
		/// Example: "ana" matches first name "Mariana".
		/// </summary>
		private static Specification<FranchiseStaff> SpecFranchiseStaffByFullSearch(string value)
		{
			Specification<FranchiseStaff> result = new DirectSpecification<FranchiseStaff>(s => s.Staff.Person.LastName.ToLower().Contains(value.ToLower()));
			result |= new DirectSpecification<FranchiseStaff>(s => s.Staff.Person.FirstName.ToLower().Contains(value.ToLower()));
			result |= new DirectSpecification<FranchiseStaff>(s => s.Staff.Person.UidSerie.ToLower().Contains(value.ToLower()));
			return result;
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
		/// Matches the person uid ignoring case and keeps only records without a deactivation date,
		/// so staff who were deactivated can be added to the same group again.
		/// </summary>
		private static Specification<FranchiseStaff> SpecFranchiseStaffPrevious(string uidCode, string uidSerie)
		{
			Specification<FranchiseStaff> result = new DirectSpecification<FranchiseStaff>(r =>
				r.Staff.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase) &&
				r.Staff.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase));
			result &= new DirectSpecification<FranchiseStaff>(r => r.DeactivatedDate == null);
			return result;
		}

		private static Specification<FranchiseStaff> SpecExistingFranchiseStaff(string uidCode, string uidSerie)
		{
			return new DirectSpecification<FranchiseStaff>(r =>
				r.Staff.Person.UidSerie.Equals(uidSerie, StringComparison.InvariantCultureIgnoreCase) &&
				r.Staff.Person.UidCode.Equals(uidCode, StringComparison.InvariantCultureIgnoreCase));
		}

		private static Specification<FranchiseGroup> SpecFranchiseGroupFilterByCode(string code)
		{
			return new DirectSpecification<FranchiseGroup>(c => c.Code.Equals(code, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Either name or code containing the value, ignoring case, is enough to match.
		/// </summary>
		private static Specification<FranchiseGroup> SpecFranchiseGroupFilterFullSearch(string value)
		{
			Specification<FranchiseGroup> result = new DirectSpecification<FranchiseGroup>(f => f.Name.ToLower().Contains(value.ToLower()));
			result |= new DirectSpecification<FranchiseGroup>(s => s.Code.ToLower().Contains(value.ToLower()));

			return result;
		}

		/// <summary>
		/// Blank strings become null, and the remaining values are trimmed. Phones must not be
		/// null, because Count is read directly.
		/// </summary>
		private static void TrimFranchiseGroup(FranchiseGroupSaveDto franchise)
		{
			franchise.Code = String.IsNullOrWhiteSpace(franchise.Code) ? null : franchise.Code.Trim();
			franchise.Email = String.IsNullOrWhiteSpace(franchise.Email) ? null : franchise.Email.ToLowerInvariant().Trim();
			franchise.Name = String.IsNullOrWhiteSpace(franchise.Name) ? null : FirstToCapital(franchise.Name.Trim());
		    if (franchise.Address != null)
		    {
                TrimAddress(franchise.Address);
			}

		    if (franchise.Phones.Count <= 0)
		    {
                return;
		    }

            TrimPhones(franchise.Phones);
		}

        /// <summary>
        /// UidCode is left as it is; only the serie, names, email and note are normalized.
        /// </summary>
        private static void TrimFranchiseStaff(FranchiseStaffDto franchiseStaffInfo)
		{
            franchiseStaffInfo.DeactivateNote = String.IsNullOrWhiteSpace(franchiseStaffInfo.DeactivateNote) ? null : franchiseStaffInfo.DeactivateNote.Trim();
			// Names go through ToTitleCase, unlike group and office names which only get their
			// first letter capitalized. Example: "mARIA joSE" becomes "Maria Jose".
			franchiseStaffInfo.Staff.Person.FirstName = String.IsNullOrWhiteSpace(franchiseStaffInfo.Staff.Person.FirstName) ? null : ToTitleCase(franchiseStaffInfo.Staff.Person.FirstName.Trim());
			franchiseStaffInfo.Staff.Person.LastName = String.IsNullOrWhiteSpace(franchiseStaffInfo.Staff.Person.LastName) ? null : ToTitleCase(franchiseStaffInfo.Staff.Person.LastName.Trim());
			franchiseStaffInfo.Staff.Person.Email = String.IsNullOrWhiteSpace(franchiseStaffInfo.Staff.Person.Email) ? null : franchiseStaffInfo.Staff.Person.Email.ToLowerInvariant().Trim();
			franchiseStaffInfo.Staff.Person.UidSerie = String.IsNullOrWhiteSpace(franchiseStaffInfo.Staff.Person.UidSerie) ? null : franchiseStaffInfo.Staff.Person.UidSerie.Trim();
		    if (franchiseStaffInfo.Staff.Person.Address != null)
		    {
                TrimAddress(franchiseStaffInfo.Staff.Person.Address);
            }

            if (franchiseStaffInfo.Staff.Person.Phones.Count <= 0)
            {
                return;
            }

            TrimPhones(franchiseStaffInfo.Staff.Person.Phones);
        }

		/// <summary>
		/// DeactivateNote is normalized here too: blank becomes null. UpdateBranchOffice treats a
		/// null note as "not deactivated".
		/// </summary>
		private static void TrimBranchOffice(BranchOfficeDto branchOfficeInfo)
		{
			branchOfficeInfo.DeactivateNote = String.IsNullOrWhiteSpace(branchOfficeInfo.DeactivateNote) ? null : branchOfficeInfo.DeactivateNote.Trim();
			branchOfficeInfo.Description = String.IsNullOrWhiteSpace(branchOfficeInfo.Description) ? null : branchOfficeInfo.Description.Trim();
			branchOfficeInfo.Name = String.IsNullOrWhiteSpace(branchOfficeInfo.Name) ? null : FirstToCapital(branchOfficeInfo.Name.Trim());
			branchOfficeInfo.Code = String.IsNullOrWhiteSpace(branchOfficeInfo.Code) ? null : branchOfficeInfo.Code.Trim();
			if (branchOfficeInfo.Address != null)
			{
				TrimAddress(branchOfficeInfo.Address);
			}

			if (branchOfficeInfo.Phones.Count <= 0)
			{
				return;
			}

			TrimPhones(branchOfficeInfo.Phones);
		}

        /// <summary>
        /// Only null is checked, so whitespace-only fields are trimmed to empty strings rather than
        /// set to null.
        /// </summary>
        private static void TrimPhones(IEnumerable<PhoneDto> phonesInfoList)
        {
            foreach (var p in phonesInfoList)
            {
                p.AreaCode = p.AreaCode == null ? null : p.AreaCode.Trim();
                p.CountryCode = p.CountryCode == null ? null : p.CountryCode.Trim();
                p.Name = p.Name == null ? null : FirstToCapital(p.Name.Trim());
                p.Number = p.Number == null ? null : p.Number.Trim();
            }
        }

        /// <summary>
        /// Apartment, neighborhood and street get their first letter capitalized; floor, street
        /// number and zip code are only trimmed.
        /// </summary>
        private static void TrimAddress(AddressDto address)
		{
		    address.Apartment = String.IsNullOrWhiteSpace(address.Apartment) ? null : FirstToCapital(address.Apartment.Trim());
            address.Floor = String.IsNullOrWhiteSpace(address.Floor) ? null : address.Floor.Trim();
            address.Neighborhood = String.IsNullOrWhiteSpace(address.Neighborhood) ? null : FirstToCapital(address.Neighborhood.Trim());
            address.Street = String.IsNullOrWhiteSpace(address.Street) ? null : FirstToCapital(address.Street.Trim());
		    address.StreetNumber = String.IsNullOrWhiteSpace(address.StreetNumber) ? null : address.StreetNumber.Trim();
		    address.ZipCode = String.IsNullOrWhiteSpace(address.ZipCode) ? null : address.ZipCode.Trim();
        }

		/// <summary>
		/// Upper-cases only the first character, using the invariant culture, and leaves the rest
		/// unchanged. Example: "north side" becomes "North side". Null or blank input is returned
		/// as is.
		/// </summary>
		private static string FirstToCapital(string data)
		{
			if (String.IsNullOrWhiteSpace(data))
			{
				return data;
			}

			var chars = data.ToCharArray();
			chars[0] = chars[0].ToString(CultureInfo.InvariantCulture).ToUpperInvariant()[0];
			return new string(chars);
		}

		/// <summary>
		/// Lowercases everything first so the current culture's title casing also fixes all-caps
		/// words. Example: "SMITH" becomes "Smith".
		/// </summary>
		private static string ToTitleCase(string data)
		{
			return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(data.ToLowerInvariant());
		}

		/// <summary>
		/// Updates the user, then the person and staff data, then the staff entity. Each later step
		/// runs only after the earlier ones succeed, and the user change reaches the user
		/// management service before the local save.
		/// </summary>
		private FranchiseStaff UpdateFranchiseStaff(FranchiseStaffSaveDto franchiseStaffInfo, IUserManagementApplicationService userManagementSvc)
		{
			var franchiseStaff = this.GetFranchiseStaff(franchiseStaffInfo.Id);
			if (franchiseStaff == null)
			{
				throw new BusinessRulesException(BusinessRulesCode.FranchiseStaffNotExists.Message, BusinessRulesCode.FranchiseStaffNotExists.Code);
			}

			//Valida si es un cliente y si se ha modificado algún dato básico en la validación
			var currentCustomer = this.ViewCustomer.Get(franchiseStaff.Staff.Person.Id);
			// Performs the same basic-data check as on creation, so a staff member who is also a
			// customer cannot have name, email or uid changed here.
			if (currentCustomer != null && !this.VerifyCustomerBasicData(currentCustomer, franchiseStaffInfo))
			{
				throw BusinessRulesCode.StaffCustomerModifyNotAllowed.NewBusinessException();
			}
			//Fin verifica cliente antes de modificar persona y staff

			//Actualizar Usuario
			var user = userManagementSvc.GetUser(franchiseStaff.UserId.Value);
			// UserId is read with .Value, which throws InvalidOperationException if the staff
			// record has no linked user.
			user.Email = franchiseStaffInfo.Staff.Person.Email;
			user.UidSerie = franchiseStaffInfo.Staff.Person.UidSerie;
			user.UidCode = franchiseStaffInfo.Staff.Person.UidCode;
			user.FirstName = franchiseStaffInfo.Staff.Person.FirstName;
			user.LastName = franchiseStaffInfo.Staff.Person.LastName;
			user.Roles = franchiseStaffInfo.Roles;
			// The staff role is stored as a user attribute, so it changes along with the entity.
			user.SetAttributeValue(CodeConst.Attribute.StaffRole.Code, franchiseStaffInfo.StaffRoleCode);
			userManagementSvc.ModifyUser(user);
			//Fin actualizar usuario

			//Verificar y modificar Personas
			var staffService = new StaffService(this.context);
			staffService.UpdateStaff(franchiseStaffInfo.Staff, franchiseStaff.Staff);
			//Fin actualizar personas

			//Actualiza franquiciado
			franchiseStaffInfo.DeactivatedDate = franchiseStaffInfo.DeactivateNote != null ? (DateTimeOffset?)(franchiseStaff.DeactivatedDate ?? DateTimeOffset.UtcNow) : null;
			FranchiseAdapter.AdaptToFranchiseStaff(franchiseStaffInfo, franchiseStaff);
			//Fin actualizar franquiciado

			return franchiseStaff;
		}

		private FranchiseGroup UpdateFranchiseGroup(FranchiseGroupSaveDto franchiseInfo, IUserManagementApplicationService userManagementApplicationSvc)
		{
			// Trimming runs before the code comparison, so a code that differs only by surrounding
			// spaces does not count as a change.
			TrimFranchiseGroup(franchiseInfo);
			//Busqueda de la informacion de la franquicia
			var result = this.GetFranchiseGroup(franchiseInfo.Id);

			if (result == null)
			{
				throw new BusinessRulesException(string.Format("No existe la franquicia solicitada. Id: {0}, Name: {1}", franchiseInfo.Id, franchiseInfo.Name), "FranchiseNotExists");
			}

			// The duplicate check only runs when the code changed; that comparison is
			// case-sensitive. Passing result.Id lets the group's own record be ignored.
			if (!result.Code.Equals(franchiseInfo.Code) && EvalExistsFranchiseGroup(franchiseInfo.Code, result.Id))
			{
				throw new BusinessRulesException(BusinessRulesCode.DuplicateUid.Message, BusinessRulesCode.DuplicateUid.Code);
			}

			//Actualiza Usuario
			var user = userManagementApplicationSvc.GetUser(result.UserId);
			user.Email = franchiseInfo.Email;
			user.UidSerie = franchiseInfo.Code;
			// The user's uid is rebuilt from the group code, matching how NewFranchiseGroup
			// created it.
			user.UidCode = CodeConst.UidType.FranchiseGroupCode.Code;
			user.FirstName = franchiseInfo.Name;
			userManagementApplicationSvc.ModifyUser(user);
			//Fin actualizar usuario

			//Actualiza Telefóno
			this.MergeFranchiseGroupPhone(franchiseInfo, result);
			//Fin Telefóno

			//Actualiza Dirección
			var locationSvc = new LocationService(this.context);
			// Returns the address to assign, either the existing one updated or a new one.
			result.Address = locationSvc.UpdateOrNewAddress(franchiseInfo.Address, result.Address);
			//Fin Dirección

			result.Name = franchiseInfo.Name;
			// Name and code are copied last, after the user, phones and address have been updated.
			result.Code = franchiseInfo.Code;

			return result;
		}

		private BranchOffice UpdateBranchOffice(BranchOfficeDto branchOfficeInfo)
		{
			// Trimming first turns a blank DeactivateNote into null, which the activation rules
			// below depend on.
			TrimBranchOffice(branchOfficeInfo);
			var branchOffice = this.GetBranchOffice(branchOfficeInfo.Id);

			if (branchOffice == null)
			{
				throw BusinessRulesCode.BranchOfficeByCodeNotExists.NewBusinessException(branchOfficeInfo.Code);
			}

			// Throws when the office is currently active, the request carries no deactivation note
			// (matching the stored null), and the request moves the activation to a different
			// calendar date. Example: stored active since day 5, request day 7 with no note →
			// throws. With a note, the date change is allowed.
			if (branchOfficeInfo.DeactivateNote == null &&
				branchOfficeInfo.DeactivateNote == branchOffice.DeactivateNote &&
				(
					branchOffice.ActivatedDate != null &&
					branchOfficeInfo.ActivatedDate != null &&
					branchOfficeInfo.ActivatedDate.Value.Date != branchOffice.ActivatedDate.Value.Date &&
					branchOffice.DeactivatedDate == null
				)
			)
			{
				throw BusinessRulesCode.BranchOfficeShouldNotChangeActivate.NewBusinessException();
			}

			// An office that was never activated cannot receive a deactivation note.
			if (branchOffice.ActivatedDate == null && branchOfficeInfo.DeactivateNote != null)
			{
				throw BusinessRulesCode.BranchOfficeDeactivateWithoutActivate.NewBusinessException();
			}

			// Passing the office's own id lets it keep its current code while still rejecting a
			// code used by another office.
			if (this.EvalExistsBranchOffice(branchOfficeInfo.Code, branchOffice.Id))
			{
				throw BusinessRulesCode.DuplicateCode.NewBusinessException();
			}

			//Actualiza Telefóno
			this.MergeBranchOfficePhone(branchOfficeInfo, branchOffice);
			//Fin Telefóno

			branchOfficeInfo.DeactivatedDate = branchOfficeInfo.DeactivateNote != null ? (DateTimeOffset?)(branchOffice.DeactivatedDate ?? DateTimeOffset.UtcNow) : null;

			//Actualiza Dirección
			var locationSvc = new LocationService(this.context);
			branchOffice.Address = locationSvc.UpdateOrNewAddress(branchOfficeInfo.Address, branchOffice.Address);
			//Fin Dirección

			branchOffice.Name = branchOfficeInfo.Name;
			branchOffice.Description = branchOfficeInfo.Description;
			branchOffice.DeactivateNote = branchOfficeInfo.DeactivateNote;
			// A note keeps the existing deactivation date or sets it to now, and no note clears
			// it. This update can therefore deactivate or reactivate, and ActivatedDate is taken
			// from the request as given.
			branchOffice.DeactivatedDate = branchOfficeInfo.DeactivatedDate;
			branchOffice.ActivatedDate = branchOfficeInfo.ActivatedDate;
			branchOffice.Code = branchOfficeInfo.Code;
			return branchOffice;
		}

		/// <summary>
		/// Throws if the office is missing or already active, or if the requested date lies on an
		/// earlier calendar date than today in UTC. Without a requested date, the office comes back
		/// unchanged.
		/// </summary>
		private BranchOffice EnableBranchOffice(BranchOfficeDto branchOfficeInfo)
		{
			var branchOffice = this.GetBranchOffice(branchOfficeInfo.Id);

			if (branchOffice == null)
			{
				throw BusinessRulesCode.BranchOfficeNotExists.NewBusinessException();
			}

			if (branchOffice.ActivatedDate.HasValue && !branchOffice.DeactivatedDate.HasValue)
			{
				throw BusinessRulesCode.BranchOfficeIsAlreadyActivated.NewBusinessException();
			}

			// The request date is taken in its own offset and today's date in UTC. Example: an
			// office activated and later deactivated can be reactivated with today's or a future
			// date, but not with yesterday's.
			if (branchOfficeInfo.ActivatedDate.HasValue && branchOfficeInfo.ActivatedDate.Value.Date < DateTimeOffset.UtcNow.Date)
			{
				throw BusinessRulesCode.BranchOfficeActivatedDateCannotBeMinorToday.NewBusinessException();
			}

			if (!branchOfficeInfo.ActivatedDate.HasValue)
			{
				return branchOffice;
			}

            // Reactivation clears the previous deactivation note and date, so
            // IsEnabledBranchOffice sees the office as enabled.
            branchOffice.ActivatedDate = branchOfficeInfo.ActivatedDate;
            branchOffice.DeactivateNote = null;
            branchOffice.DeactivatedDate = null;
            this.ViewBranchOffice.Modify(branchOffice);

			return branchOffice;
		}

		private BranchOffice DisableBranchOffice(BranchOfficeDto branchOfficeInfo)
		{
			var branchOffice = this.GetBranchOffice(branchOfficeInfo.Id);

			if (branchOffice == null)
			{
				throw BusinessRulesCode.BranchOfficeNotExists.NewBusinessException();
			}

			// A note is required only when the request supplies a DeactivatedDate. The stored date
			// is always the current time, not the requested one.
			if (branchOfficeInfo.DeactivatedDate.HasValue && branchOfficeInfo.DeactivateNote == null)
			{
				throw BusinessRulesCode.BranchOfficeDeactivateNote.NewBusinessException();
			}
            // Trimming is done after the check, so a whitespace-only note passes and is stored as
            // an empty string.
            branchOfficeInfo.DeactivateNote = branchOfficeInfo.DeactivateNote == null ? null : branchOfficeInfo.DeactivateNote.Trim();

            if (branchOffice.ActivatedDate == null)
			{
				throw BusinessRulesCode.BranchOfficeDeactivateWithoutActivate.NewBusinessException();
			}

			if (branchOffice.DeactivatedDate.HasValue)
			{
				throw BusinessRulesCode.BranchOfficeIsAlreadyDeactivated.NewBusinessException();
			}

			branchOffice.DeactivateNote = branchOfficeInfo.DeactivateNote;
			branchOffice.DeactivatedDate = DateTimeOffset.UtcNow;
			this.ViewBranchOffice.Modify(branchOffice);

			return branchOffice;
		}

		/// <summary>
		/// Works on the newest record for the office without checking whether it is already
		/// deactivated. If it is, its date and user are overwritten. The change is saved
		/// immediately.
		/// </summary>
		private ManualExchangeEnabled DisableManualExchangeEnabled(ManualExchangeEnabledDto manualExchangeEnabledInfo)
		{
			var manualExchangeEnabled = this.GetManualExchangeEnabled(manualExchangeEnabledInfo.BranchOfficeId);

			if (manualExchangeEnabled == null)
			{
				throw BusinessRulesCode.BranchOfficeNotExists.NewBusinessException();
			}

			// The user who creates the new request is recorded as the one who deactivated the old
			// record.
			manualExchangeEnabled.DeactivatedUser = manualExchangeEnabledInfo.CreatedUser;
			manualExchangeEnabled.DeactivatedDate = DateTimeOffset.UtcNow;
			this.ViewManualExchangeEnabled.Modify(manualExchangeEnabled);
			this.context.ApplyChanges();

			return manualExchangeEnabled;
		}

		/// <summary>
		/// Both the office and the target group must exist, or BranchOfficeNotExists or
		/// FranchiseGroupNotExists is thrown.
		/// </summary>
		private BranchOffice ChangeBranchOfficeFranchiseGroup(MigrateBranchOfficeDto branchOfficeInfo)
		{
			var branchOffice = this.GetBranchOffice(branchOfficeInfo.Id);

			if (branchOffice == null)
			{
				throw BusinessRulesCode.BranchOfficeNotExists.NewBusinessException();
			}

			var franchiseGroup = this.GetFranchiseGroup(branchOfficeInfo.NewFranchiseGroupId);

			if (franchiseGroup == null)
			{
				throw BusinessRulesCode.FranchiseGroupNotExists.NewBusinessException();
			}

			branchOffice.FranchiseGroupId = branchOfficeInfo.NewFranchiseGroupId;

			return branchOffice;
		}

		/// <summary>
		/// Builds the entity without adding it to a view; AddBranchOffice adds and saves it.
		/// </summary>
		private BranchOffice NewBranchOffice(BranchOfficeDto branchOfficeInfo)
		{
			TrimBranchOffice(branchOfficeInfo);

			if (this.EvalExistsBranchOffice(branchOfficeInfo.Code))
			{
				throw BusinessRulesCode.DuplicateCode.NewBusinessException();
			}

			// New offices start without a deactivation note, whatever the request carried.
			branchOfficeInfo.DeactivateNote = null;
			var result = FranchiseAdapter.AdaptToBranchOffice(branchOfficeInfo);
			result.GenerateNewIdentity();
			// CreatedDate must be set before the log below, which copies it into LogDate.
			result.CreatedDate = DateTimeOffset.UtcNow;
			// Every new office starts with one zero-point log entry of the new-branch-office event
			// type.
			result.PointsLog = new List<BranchOfficePointsLog>
				                   {
					                   new BranchOfficePointsLog
						                   {
							                   EventTypeCode = CodeConst.EventType.NewBranchOffice.Code,
							                   Points = 0,
							                   LogDate = result.CreatedDate,
							                   Note = CodeConst.EventType.NewBranchOffice.Description
						                   }
				                   };
			return result;
		}

		/// <summary>
		/// Only an active newest record is deactivated first. Example: newest record already
		/// deactivated → nothing is deactivated and a new record is simply created.
		/// </summary>
		private ManualExchangeEnabled NewManualExchangeEnabled(ManualExchangeEnabledDto manualExchangeEnabledInfo)
		{
			if (this.EvalExistsManualExchangeEnabled(manualExchangeEnabledInfo.BranchOfficeId))
			{
				this.DeactivateManualExchangeEnabled(manualExchangeEnabledInfo);
			}

			var result = FranchiseAdapter.AdaptToManualExchangeEnabled(manualExchangeEnabledInfo);
			result.CreatedDate = DateTimeOffset.UtcNow;
			result.DeactivatedDate = null;
			return result;
		}

		/// <summary>
		/// Existing phones matched by id in the request are updated, and those missing from it are
		/// deleted. Request phones with id 0 are added. Request phones with a non-zero id that
		/// matches no existing phone are ignored.
		/// </summary>
		private void MergeFranchiseGroupPhone(FranchiseGroupDto franchiseInfo, FranchiseGroup franchiseGroup)
		{
			var idToDelete = new List<Int32>();

			foreach (var phone in franchiseGroup.Phones)
			{
				var phoneInfo = franchiseInfo.Phones.FirstOrDefault(r => r.Id == phone.Id);
				if (phoneInfo == null)
				{
					idToDelete.Add(phone.Id);
					continue;
				}

				phoneInfo.AdaptToPhone(phone);
				this.ViewFranchiseGroupPhone.Modify(phone);
			}

			foreach (var phoneInfo in franchiseInfo.Phones.Where(r => r.Id == 0))
			{
				var phone = phoneInfo.AdaptTo<FranchiseGroupPhone>();
				phone.FranchiseGroupId = franchiseGroup.Id;
				this.ViewFranchiseGroupPhone.Add(phone);
			}

			// Deletions are applied after the loop over Phones, not while it is being enumerated.
			foreach (var id in idToDelete)
			{
				this.ViewFranchiseGroupPhone.Remove(id);
			}
		}

		/// <summary>
		/// Applies the same merge rules as MergeFranchiseGroupPhone to branch office phones.
		/// </summary>
		private void MergeBranchOfficePhone(BranchOfficeDto branchOfficeInfo, BranchOffice branchOffice)
		{
			var idToDelete = new List<Int32>();

			foreach (var phone in branchOffice.Phones)
			{
				var phoneInfo = branchOfficeInfo.Phones.FirstOrDefault(r => r.Id == phone.Id);
				if (phoneInfo == null)
				{
					idToDelete.Add(phone.Id);
					continue;
				}

				phoneInfo.AdaptToPhone(phone);
				this.ViewBranchOfficePhone.Modify(phone);
			}

			foreach (var phoneInfo in branchOfficeInfo.Phones.Where(r => r.Id == 0))
			{
				var phone = phoneInfo.AdaptTo<BranchOfficePhone>();
				phone.BranchOfficeId = branchOffice.Id;
				this.ViewBranchOfficePhone.Add(phone);
			}

			foreach (var id in idToDelete)
			{
				this.ViewBranchOfficePhone.Remove(id);
			}
		}

		/// <summary>
		/// Returns true when another group already has this code, ignoring case. With no id, any
		/// match counts, because a null Nullable&lt;Guid&gt; never equals a boxed Guid. With an id,
		/// a match on that same group is ignored.
		/// </summary>
		private bool EvalExistsFranchiseGroup(string code, Guid? franchiseGroupId = null)
		{
			var currentFranchise = this.GetFranchiseGroup(code);
			return (currentFranchise != null) && !franchiseGroupId.Equals(currentFranchise.Id);
		}

		/// <summary>
		/// Applies the same rule for offices. Example: an office renamed to its own code passes,
		/// while the same code on another office returns true.
		/// </summary>
		private bool EvalExistsBranchOffice(string code, Guid ? branchOfficeId = null)
		{
			var currentBranchOffice = this.GetBranchOffice(code);
			return (currentBranchOffice != null) && !branchOfficeId.Equals(currentBranchOffice.Id);
		}

		private bool EvalExistsManualExchangeEnabled(Guid branchOfficeId)
		{
			var currentManualExchangeEnabled = this.GetManualExchangeEnabled(branchOfficeId);
			// The office id test always holds for a record found by that id, so the result depends
			// on whether the newest record exists and has no deactivation date.
			return (currentManualExchangeEnabled != null) && branchOfficeId.Equals(currentManualExchangeEnabled.BranchOfficeId) && !currentManualExchangeEnabled.DeactivatedDate.HasValue;
		}

		/// <summary>
		/// All five fields must be equal ignoring case under the current culture; two nulls are
		/// equal, and null versus a value is not.
		/// </summary>
		private bool VerifyCustomerBasicData(Customer customer, FranchiseStaffSaveDto franchiseStaffInfo)
		{
			return string.Equals(franchiseStaffInfo.Staff.Person.FirstName, customer.Person.FirstName, StringComparison.CurrentCultureIgnoreCase)
				&& string.Equals(franchiseStaffInfo.Staff.Person.LastName, customer.Person.LastName, StringComparison.CurrentCultureIgnoreCase)
				&& string.Equals(franchiseStaffInfo.Staff.Person.Email, customer.Person.Email, StringComparison.CurrentCultureIgnoreCase)
				&& string.Equals(franchiseStaffInfo.Staff.Person.UidCode, customer.Person.UidCode, StringComparison.CurrentCultureIgnoreCase)
				&& string.Equals(franchiseStaffInfo.Staff.Person.UidSerie, customer.Person.UidSerie, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
