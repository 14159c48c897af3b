/*
 * Integration tests for franchise groups, their branch offices and the manual-exchange window, all
 * run against the shared test database. NewLocation, NewGroup and NewOffice save their rows at
 * once and are also used by ExchangeTests to set up customers. Every test uses codes of its own
 * (FG-A1, BO-C1 and so on) because the database and its unique codes live for the whole run. Tests
 * that check persisted results open a second DataContext so they read from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.FranchiseContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class FranchiseTests
    {
        private readonly Database database;
        private readonly InMemoryUserManagementService users = new InMemoryUserManagementService();

        public FranchiseTests(Database database)
        {
            this.database = database;
        }

        internal static int NewLocation(DataContext context, string name)
        {
            // The location's code is its name, and it is typed as a city.
            var location = new Location { Name = name, Code = name, LocationTypeCode = CodeConst.LocationType.City.Code };
            context.GetView<Location, int>().Add(location);
            context.ApplyChanges();
            return location.Id;
        }

        internal static FranchiseGroup NewGroup(DataContext context, IUserManagementApplicationService users, string code)
        {
            // Passing the user service makes AddFranchiseGroup also create the group's
            // administrator login; the email is given in mixed case and one phone is attached.
            return new FranchiseService(context).AddFranchiseGroup(new FranchiseGroupSaveDto
            {
                Code = code, Name = "grupo " + code, Email = "Admin@" + code + ".com",
                Phones = new List<PhoneDto> { new PhoneDto { CountryCode = "54", AreaCode = "11", Number = "4444-0000", Name = "central" } }
            }, users);
        }

        internal static BranchOffice NewOffice(DataContext context, Guid groupId, string code)
        {
            // The office is created with an empty phone list and no address or activation date.
            return new FranchiseService(context).AddBranchOffice(new BranchOfficeDto
            {
                Code = code, Name = "sucursal " + code, FranchiseGroupId = groupId, Phones = new List<PhoneDto>()
            });
        }

        [Fact]
        public void FranchiseGroupIsCreatedWithItsAdministratorLoginModifiedFoundAndPaged()
        {
            using (var context = database.NewContext())
            {
                var service = new FranchiseService(context);
                var group = NewGroup(context, users, "FG-A1");

                // The administrator login's user name is "FA" followed by the group code.
                var admin = users.GetUser("FAFG-A1");
                Assert.Equal(admin.Id, group.UserId);
                // The stored email is lowercased: "Admin@FG-A1.com" becomes "admin@fg-a1.com".
                Assert.Equal("admin@fg-a1.com", admin.Email);
                // The login holds exactly one role and carries the group id and the franchise
                // scope as attributes.
                Assert.Equal(new[] { CodeConst.Role.SmartLoyaltyFranchiseGroupAdmin.Code }, admin.Roles);
                Assert.Equal(group.Id.ToString(), admin.Attributes.Single(a => a.AttributeCode == CodeConst.Attribute.FranchiseGroupId.Code).Value);
                Assert.Equal(CodeConst.Scope.Franchise.Code, admin.Attributes.Single(a => a.AttributeCode == CodeConst.Attribute.Scope.Code).Value);

                var locationId = NewLocation(context, "Rosario");
                // The modification replaces name, email and address and sends an empty phone list,
                // which removes the group's phone.
                service.ModifyFranchiseGroup(new FranchiseGroupSaveDto
                {
                    Id = group.Id, UserId = Guid.NewGuid(), Code = "FG-A1", Name = "norte", Email = "otro@fg.com", // a request's user id is not the group's login
                    Address = new AddressDto { Street = "san martín", StreetNumber = "100", LocationId = locationId },
                    Phones = new List<PhoneDto>()
                }, users);
                // The new email reaches the login found through group.UserId.
                Assert.Equal("otro@fg.com", users.GetUser(group.UserId).Email);
            }
            using (var context = database.NewContext())
            {
                var service = new FranchiseService(context);
                // Lookup by code ignores case: "fg-a1" finds "FG-A1".
                var group = service.GetFranchiseGroup("fg-a1");
                // Name and street come back with the first letter upper-cased: "norte" becomes
                // "Norte", "san martín" becomes "San martín".
                Assert.Equal("Norte", group.Name);
                Assert.Equal("San martín", group.Address.Street);
                Assert.Empty(group.Phones);

                NewGroup(context, users, "FG-A2");
                // FullSearch on "FG-A" matches only the two groups of this test, so the count is
                // exactly 2.
                var filter = new FilterInfo { Spec = "FullSearch", Value = "FG-A" };
                var sort = new[] { new SortInfo { Field = "Code", Direction = OrderDirection.Descending } };
                Assert.Equal(2, service.CountFranchiseGroup(filter));
                // Pages are numbered from 1: with one row per page and codes descending, page 1
                // holds FG-A2 and page 2 holds FG-A1.
                Assert.Equal("FG-A2", service.QueryFranchiseGroup(1, 1, sort, filter).Single().Code);
                Assert.Equal("FG-A1", service.QueryFranchiseGroup(2, 1, sort, filter).Single().Code);
                Assert.Equal("FG-A1", FranchiseAdapter.AdaptToFranchiseGroupDto(group).Code);
            }
        }

        [Fact]
        public void FranchiseGroupRulesAnswerWithTheirErrors()
        {
            using (var context = database.NewContext())
            {
                var service = new FranchiseService(context);
                var group = NewGroup(context, users, "FG-B1");
                NewGroup(context, users, "FG-B2");

                // A second group with an existing code is rejected with DuplicateCode.
                var duplicate = Assert.Throws<BusinessRulesException>(() => NewGroup(context, users, "FG-B1"));
                Assert.Equal(BusinessRulesCode.DuplicateCode.Code, duplicate.Code);

                var unknown = Assert.Throws<BusinessRulesException>(() => service.ModifyFranchiseGroup(
                    new FranchiseGroupSaveDto { Id = Guid.NewGuid(), Code = "X", Name = "x", Phones = new List<PhoneDto>() }, users));
                // An unknown group id gives a code checked here as a plain string.
                Assert.Equal("FranchiseNotExists", unknown.Code);

                var taken = Assert.Throws<BusinessRulesException>(() => service.ModifyFranchiseGroup(
                    new FranchiseGroupSaveDto { Id = group.Id, UserId = group.UserId, Code = "FG-B2", Name = "x", Phones = new List<PhoneDto>() }, users));
                // Giving a group another group's code on modification is reported as DuplicateUid,
                // not DuplicateCode.
                Assert.Equal(BusinessRulesCode.DuplicateUid.Code, taken.Code);
            }
        }

        [Fact]
        public void BranchOfficeIsCreatedModifiedActivatedDeactivatedMigratedValidatedAndSearched()
        {
            Guid officeId, groupId, otherGroupId;
            using (var context = database.NewContext())
            {
                var service = new FranchiseService(context);
                groupId = NewGroup(context, users, "FG-C1").Id;
                otherGroupId = NewGroup(context, users, "FG-C2").Id;
                var locationId = NewLocation(context, "Mendoza");
                // The code is sent with surrounding spaces; later lookups by "bo-c1" show it was
                // trimmed and matched regardless of case.
                var office = service.AddBranchOffice(new BranchOfficeDto
                {
                    Code = " BO-C1 ", Name = "centro", FranchiseGroupId = groupId,
                    Address = new AddressDto { Street = "belgrano", StreetNumber = "12", LocationId = locationId },
                    Phones = new List<PhoneDto> { new PhoneDto { CountryCode = "54", AreaCode = "261", Number = "1", Name = "caja" } }
                });
                officeId = office.Id;
                // Creating an office writes one points log entry of the new-branch-office event
                // type.
                Assert.Equal(CodeConst.EventType.NewBranchOffice.Code, office.PointsLog.Single().EventTypeCode);
                // A new office isn't enabled until it is activated.
                Assert.False(service.IsEnabledBranchOffice(officeId));

                Assert.True(service.ActivateBranchOffice(new BranchOfficeDto { Id = officeId, ActivatedDate = DateTimeOffset.UtcNow }));
                Assert.True(service.IsEnabledBranchOffice(officeId));

                var phoneId = office.Phones.Single().Id;
                // The phone sent with its existing Id is updated to number 2 and the one without
                // an Id is added, leaving numbers 2 and 3.
                service.ModifyBranchOffice(new BranchOfficeDto
                {
                    Id = officeId, Code = "BO-C1", Name = "centro sur", FranchiseGroupId = groupId, ActivatedDate = office.ActivatedDate,
                    Address = new AddressDto { Street = "mitre", StreetNumber = "40", LocationId = locationId },
                    Phones = new List<PhoneDto>
                    {
                        new PhoneDto { Id = phoneId, CountryCode = "54", AreaCode = "261", Number = "2", Name = "caja" },
                        new PhoneDto { CountryCode = "54", AreaCode = "261", Number = "3", Name = "gerencia" }
                    }
                });
            }
            using (var context = database.NewContext())
            {
                var service = new FranchiseService(context);
                var office = service.GetBranchOffice("bo-c1");
                Assert.Equal("Centro sur", office.Name);
                Assert.Equal("Mitre", office.Address.Street);
                Assert.Equal(new[] { "2", "3" }, office.Phones.Select(p => p.Number).OrderBy(n => n));

                // Filters combine: offices of this group that are activated, of which there is
                // only this one.
                Assert.Single(service.QueryBranchOffice(1, 10, new List<SortInfo> { new SortInfo { Field = "Name" } },
                    new List<FilterInfo> { new FilterInfo { Spec = "FranchiseGroup", Value = groupId.ToString() }, new FilterInfo { Spec = "Activated" } }));
                // The location was created in this test, so exactly one office uses it.
                Assert.Equal(1, service.CountBranchOffice(new List<FilterInfo> { new FilterInfo { Spec = "Location", Value = office.Address.LocationId.ToString() } }));

                // ValidateBranchOffice returns the office while it belongs to the given group;
                // after the migration the same call fails with BranchOfficeNotForFranchise.
                Assert.Equal(officeId, service.ValidateBranchOffice(officeId, null, groupId, null).Id);
                service.MigrateBranchOfficeToFranchiseGroup(new MigrateBranchOfficeDto { Id = officeId, NewFranchiseGroupId = otherGroupId });
                var wrongGroup = Assert.Throws<BusinessRulesException>(() => service.ValidateBranchOffice(officeId, null, groupId, null));
                Assert.Equal(BusinessRulesCode.BranchOfficeNotForFranchise.Code, wrongGroup.Code);

                // The deactivation note is trimmed but not capitalized: " cierre " becomes
                // "cierre".
                Assert.True(service.DeactivateBranchOffice(new BranchOfficeDto { Id = officeId, DeactivatedDate = DateTimeOffset.UtcNow, DeactivateNote = " cierre " }));
                Assert.False(service.IsEnabledBranchOffice(officeId));
                Assert.Equal("cierre", service.GetBranchOffice(officeId).DeactivateNote);
                // The office now belongs to FG-C2, so the migration was saved.
                Assert.Equal("FG-C2", service.GetBranchOffice(officeId).FranchiseGroup.Code);
            }
        }

        [Fact]
        public void BranchOfficeRulesAnswerWithTheirErrors()
        {
            using (var context = database.NewContext())
            {
                var service = new FranchiseService(context);
                var groupId = NewGroup(context, users, "FG-D1").Id;
                var office = NewOffice(context, groupId, "BO-D1");

                // Office codes are unique too.
                Assert.Equal(BusinessRulesCode.DuplicateCode.Code,
                    Assert.Throws<BusinessRulesException>(() => NewOffice(context, groupId, "BO-D1")).Code);
                Assert.Equal(BusinessRulesCode.BranchOfficeNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ActivateBranchOffice(new BranchOfficeDto { Id = Guid.NewGuid() })).Code);
                // An activation date two days in the past is rejected.
                Assert.Equal(BusinessRulesCode.BranchOfficeActivatedDateCannotBeMinorToday.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ActivateBranchOffice(new BranchOfficeDto { Id = office.Id, ActivatedDate = DateTimeOffset.UtcNow.AddDays(-2) })).Code);
                // Deactivating a never-activated office fails, but once a deactivation date is set
                // the missing note is reported instead.
                Assert.Equal(BusinessRulesCode.BranchOfficeDeactivateWithoutActivate.Code,
                    Assert.Throws<BusinessRulesException>(() => service.DeactivateBranchOffice(new BranchOfficeDto { Id = office.Id })).Code);
                Assert.Equal(BusinessRulesCode.BranchOfficeDeactivateNote.Code,
                    Assert.Throws<BusinessRulesException>(() => service.DeactivateBranchOffice(new BranchOfficeDto { Id = office.Id, DeactivatedDate = DateTimeOffset.UtcNow })).Code);

                // An activation date two days in the future is accepted and stored unchanged.
                var from = DateTimeOffset.UtcNow.AddDays(2);
                service.ActivateBranchOffice(new BranchOfficeDto { Id = office.Id, ActivatedDate = from });
                Assert.Equal(from, service.GetBranchOffice(office.Id).ActivatedDate);
                Assert.Equal(BusinessRulesCode.BranchOfficeIsAlreadyActivated.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ActivateBranchOffice(new BranchOfficeDto { Id = office.Id, ActivatedDate = DateTimeOffset.UtcNow })).Code);
                // Deactivation with a note and no date succeeds; a second deactivation fails as
                // already deactivated.
                service.DeactivateBranchOffice(new BranchOfficeDto { Id = office.Id, DeactivateNote = "x" });
                Assert.Equal(BusinessRulesCode.BranchOfficeIsAlreadyDeactivated.Code,
                    Assert.Throws<BusinessRulesException>(() => service.DeactivateBranchOffice(new BranchOfficeDto { Id = office.Id, DeactivateNote = "y" })).Code);

                // Migration to an unknown group id fails.
                Assert.Equal(BusinessRulesCode.FranchiseGroupNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.MigrateBranchOfficeToFranchiseGroup(new MigrateBranchOfficeDto { Id = office.Id, NewFranchiseGroupId = Guid.NewGuid() })).Code);
                // Modifying an unknown office id fails with the code-based not-exists error.
                Assert.Equal(BusinessRulesCode.BranchOfficeByCodeNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ModifyBranchOffice(new BranchOfficeDto { Id = Guid.NewGuid(), Code = "NONE", Phones = new List<PhoneDto>() })).Code);
                // Renaming BO-D2 to "bo-d1" collides with BO-D1, so the duplicate check ignores
                // case.
                Assert.Equal(BusinessRulesCode.DuplicateCode.Code, Assert.Throws<BusinessRulesException>(() => service.ModifyBranchOffice(
                    new BranchOfficeDto { Id = NewOffice(context, groupId, "BO-D2").Id, Code = "bo-d1", Phones = new List<PhoneDto>() })).Code);
            }
        }

        [Fact]
        public void ManualExchangeIsEnabledForAWindowAndDisabled()
        {
            using (var context = database.NewContext())
            {
                var service = new FranchiseService(context);
                var office = NewOffice(context, NewGroup(context, users, "FG-E1").Id, "BO-E1");
                // Without any enabling record the manual-exchange end date is null.
                Assert.Null(service.GetBranchOfficeManualExchangeValidToDate(office.Id));

                var until = new DateTimeOffset(2030, 1, 31, 23, 0, 0, TimeSpan.Zero);
                service.AddManualExchangeEnabled(new ManualExchangeEnabledDto { BranchOfficeId = office.Id, CreatedUser = Guid.NewGuid(), ValidToDate = until });
                Assert.Equal(until, service.GetBranchOfficeManualExchangeValidToDate(office.Id));

                var later = until.AddDays(10);
                service.AddManualExchangeEnabled(new ManualExchangeEnabledDto { BranchOfficeId = office.Id, CreatedUser = Guid.NewGuid(), ValidToDate = later });
                // Enabling again replaces the end date with the newer one; it is not kept at the
                // first value.
                Assert.Equal(later, service.GetBranchOfficeManualExchangeValidToDate(office.Id));

                // Deactivation clears the window, so the lookup returns null again.
                Assert.True(service.DeactivateManualExchangeEnabled(new ManualExchangeEnabledDto { BranchOfficeId = office.Id, CreatedUser = Guid.NewGuid() }));
                Assert.Null(service.GetBranchOfficeManualExchangeValidToDate(office.Id));
            }
        }
    }
}
