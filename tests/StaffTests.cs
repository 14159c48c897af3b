/*
 * Integration tests of franchise staff and group staff, run against the shared database fixture
 * with an in-memory login store. Adding staff must also create or reuse the person's login, with
 * role, scope and staff-id attributes that tie the login to the staff record. Modifying staff
 * updates that login, searching finds staff by UID, name or role, and duplicate or unknown staff
 * are refused with business-rule codes. The static helpers are used by the sale tests to give each
 * branch office a staff member who enrols customers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Helper;
using VallaLio.Business.Membership.Service.BaseDto;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.GroupContext;
using VallaLio.Solution.SmartLoyalty.Domain.PersonContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Service.GroupContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class StaffTests
    {
        private readonly Database database;
        /// <summary>
        /// A fresh in-memory login store per test, since xUnit makes a new instance of the class
        /// for every test.
        /// </summary>
        private readonly InMemoryUserManagementService users = new InMemoryUserManagementService();

        public StaffTests(Database database)
        {
            this.database = database;
        }

        /// <summary>
        /// The phone number is padded with spaces; a later assertion expects it saved as "5555",
        /// trimmed.
        /// </summary>
        internal static StaffDto NewStaffDto(string uidSerie, string firstName = "juan", string lastName = "pérez")
        {
            return new StaffDto
            {
                Person = new PersonDto
                {
                    UidCode = "DNI", UidSerie = uidSerie, FirstName = firstName, LastName = lastName, Email = uidSerie + "@MAIL.com",
                    Phones = new List<PhoneDto> { new PhoneDto { CountryCode = "54", AreaCode = "11", Number = " 5555 ", Name = "móvil" } }
                }
            };
        }

        /// <summary>
        /// Adds the person as FranchiseGroupAdmin of the group with the login role "Seller",
        /// creating the login in the given store.
        /// </summary>
        internal static FranchiseStaff NewFranchiseStaff(DataContext context, IUserManagementApplicationService users, Guid groupId, string uidSerie)
        {
            return new FranchiseService(context).AddFranchiseStaff(new FranchiseStaffSaveDto
            {
                FranchiseGroupId = groupId, StaffRoleCode = CodeConst.StaffRole.FranchiseGroupAdmin.Code,
                Roles = new List<string> { "Seller" }, Staff = NewStaffDto(uidSerie)
            }, users);
        }

        [Fact]
        public void FranchiseStaffIsAddedWithItsLoginModifiedDeactivatedAndSearched()
        {
            using (var context = database.NewContext())
            {
                var service = new FranchiseService(context);
                var group = FranchiseTests.NewGroup(context, users, "FG-S1");
                var staff = NewFranchiseStaff(context, users, group.Id, "20111222");

                // The staff login's user name is "FS", then the first four characters of the group
                // id, then the UID series.
                var login = users.GetUser("FS" + group.Id.ToString().Substring(0, 4) + "20111222");
                Assert.Equal(login.Id, staff.UserId);
                Assert.Equal(new[] { "Seller" }, login.Roles);
                // The login carries the staff id, the franchise staff id and the staff role as
                // attributes, each present exactly once.
                Assert.Equal(staff.StaffId.ToString(), login.Attributes.Single(a => a.AttributeCode == CodeConst.Attribute.StaffId.Code).Value);
                Assert.Equal(staff.Id.ToString(), login.Attributes.Single(a => a.AttributeCode == CodeConst.Attribute.FranchiseStaffId.Code).Value);
                Assert.Equal(CodeConst.StaffRole.FranchiseGroupAdmin.Code, login.Attributes.Single(a => a.AttributeCode == CodeConst.Attribute.StaffRole.Code).Value);

                var info = FranchiseAdapter.AdaptToFranchiseStaffDto(staff);
                // UserId is set to the group's "FAFG-S1" login and a deactivation note is given;
                // the role changes to "Seller" and login roles are emptied.
                var save = new FranchiseStaffSaveDto
                {
                    Id = staff.Id, UserId = users.GetUser("FAFG-S1").Id, FranchiseGroupId = group.Id, StaffRoleCode = "Seller", Roles = new List<string>(),
                    Staff = info.Staff, DeactivateNote = "baja"
                };
                save.Staff.Person.LastName = "gómez";
                service.ModifyFranchiseStaff(save, users);
                Assert.Equal("gómez", users.GetUser(staff.UserId.Value).LastName);
                Assert.Equal("Administrator", users.GetUser("FAFG-S1").LastName); // the request's user id is not the staff's login
            }
            using (var context = database.NewContext())
            {
                var service = new FranchiseService(context);
                // The UID code is looked up as "dni", which finds the staff saved with "DNI".
                var staff = service.GetFranchiseStaff("dni", "20111222");
                Assert.Equal("gómez", staff.Staff.Person.LastName);
                Assert.Equal("5555", staff.Staff.Person.Phones.Single().Number);
                // Giving a deactivation note on modify also sets DeactivatedDate.
                Assert.Equal("baja", staff.DeactivateNote);
                Assert.NotNull(staff.DeactivatedDate);
                // FullSearch matches a part of the new last name.
                Assert.Equal(1, service.CountFranchiseStaff(staff.FranchiseGroupId, new FilterInfo { Spec = "FullSearch", Value = "góm" }));
                Assert.Single(service.QueryFranchiseStaff(staff.FranchiseGroupId, 1, 5, new List<SortInfo> { new SortInfo { Field = "Uid" } }, null));
            }
        }

        [Fact]
        public void FranchiseStaffRulesAnswerWithTheirErrors()
        {
            using (var context = database.NewContext())
            {
                var service = new FranchiseService(context);
                var group = FranchiseTests.NewGroup(context, users, "FG-S2");
                NewFranchiseStaff(context, users, group.Id, "20333444");

                // The same UID series cannot be added twice to the group.
                Assert.Equal(BusinessRulesCode.FranchiseStaffPrevious.Code,
                    Assert.Throws<BusinessRulesException>(() => NewFranchiseStaff(context, users, group.Id, "20333444")).Code);
                // Modify needs an Id of existing franchise staff; a new Guid matches none.
                Assert.Equal(BusinessRulesCode.FranchiseStaffNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ModifyFranchiseStaff(new FranchiseStaffSaveDto { Id = Guid.NewGuid(), Staff = NewStaffDto("1") }, users)).Code);
            }
        }

        [Fact]
        public void GroupStaffIsAddedWithItsLoginModifiedAndSearched()
        {
            using (var context = database.NewContext())
            {
                var service = new GroupService(context);
                // Creates a login under the name the service builds for this person's group staff,
                // "GS" plus the UID series plus "DNI".
                var earlier = new UserDto();
                earlier.SetUserName("GS27555666DNI");
                earlier.SetPassword("propia");
                users.AddUser(earlier).IsActive = false; // a switched-off login of the person's, with a password of its own
                var staff = service.AddGroupStaff(new GroupStaffSaveDto
                {
                    StaffRoleCode = CodeConst.StaffRole.GroupEmployee.Code, Roles = new List<string> { "Marketing" }, Staff = NewStaffDto("27555666", "ana", "luz")
                }, users);

                var login = users.GetUser("GS27555666DNI");
                Assert.Equal(login.Id, staff.UserId);
                // The login reused for the staff keeps its own password: hashing "propia" with the
                // stored hash gives that stored hash back.
                Assert.Equal(UserHelper.GetCryptoPass(login.UserName, "propia", login.GetCryptoPass()), login.GetCryptoPass());
                Assert.Equal(CodeConst.Scope.Group.Code, login.Attributes.Single(a => a.AttributeCode == CodeConst.Attribute.Scope.Code).Value);
                Assert.Equal(CodeConst.StaffRole.GroupEmployee.Code, login.Attributes.Single(a => a.AttributeCode == CodeConst.Attribute.StaffRole.Code).Value);
                Assert.Equal(staff.Id.ToString(), login.Attributes.Single(a => a.AttributeCode == CodeConst.Attribute.GroupStaffId.Code).Value);

                var info = GroupAdapter.AdaptToGroupStaffDto(staff);
                Assert.False(info.IsCustomer);
                // The UserId passed belongs to a new blank login, yet the role change below is
                // written on the staff's own login.
                service.ModifyGroupStaff(new GroupStaffSaveDto
                {
                    Id = staff.Id, UserId = users.AddUser(new UserDto()).Id, StaffRoleCode = "Manager", Roles = new List<string>(), Staff = info.Staff
                }, users);
                Assert.Equal("Manager", users.GetUser(staff.UserId.Value).Attributes.Single(a => a.AttributeCode == CodeConst.Attribute.StaffRole.Code).Value);

                // Adding group staff for a UID series already on file is refused.
                Assert.Equal(BusinessRulesCode.GroupStaffPrevious.Code, Assert.Throws<BusinessRulesException>(() => service.AddGroupStaff(new GroupStaffSaveDto
                {
                    StaffRoleCode = "Manager", Roles = new List<string>(), Staff = NewStaffDto("27555666")
                }, users)).Code);
                Assert.Equal(BusinessRulesCode.GroupStaffNotExists.Code, Assert.Throws<BusinessRulesException>(() => service.ModifyGroupStaff(new GroupStaffSaveDto
                {
                    Id = Guid.NewGuid(), Staff = NewStaffDto("1")
                }, users)).Code);
            }
            using (var context = database.NewContext())
            {
                var service = new GroupService(context);
                var staff = service.GetGroupStaff("DNI", "27555666");
                Assert.Equal("Manager", staff.StaffRoleCode);
                // The first name saved as "ana" is read back as "Ana".
                Assert.Equal("Ana", staff.Staff.Person.FirstName);
                Assert.Equal(1, service.CountGroupStaff(new FilterInfo { Spec = "FullSearch", Value = "27555" }));
                // After the change to "Manager", the filter GroupStaffIsNotEmployee includes this
                // staff member.
                Assert.Single(service.QueryGroupStaff(1, 10, new List<SortInfo> { new SortInfo { Field = "LastName" } }, new FilterInfo { Spec = "GroupStaffIsNotEmployee" })
                                     .Where(g => g.Id == staff.Id));

                context.GetView<GroupMarketingDivision, int>().Add(new GroupMarketingDivision { Name = "Interior" });
                context.ApplyChanges();
                Assert.Contains(service.GetGroupMarketingDivisions(), d => d.Name == "Interior");
            }
        }

        [Fact]
        public void GroupStaffWhoIsACustomerMustKeepTheCustomersDataAndShowsNoCardWhenNoneIsActive()
        {
            Guid customerId;
            using (var context = database.NewContext())
                customerId = ExchangeTests.NewCustomerWithPoints(context, users, "GS3", "37666777", 20).Id;
            using (var context = database.NewContext())
            {
                var customer = new CustomerService(context).GetCustomer(customerId);
                var blankEmail = new StaffDto { Person = customer.Person.AdaptPersonDto() };
                // The person data are the customer's own except a blank email, and that change is
                // refused for a person who is a customer.
                blankEmail.Person.Email = " ";
                Assert.Equal(BusinessRulesCode.StaffCustomerModifyNotAllowed.Code, Assert.Throws<BusinessRulesException>(() => new GroupService(context).AddGroupStaff(
                    new GroupStaffSaveDto { StaffRoleCode = "Manager", Roles = new List<string>(), Staff = blankEmail }, users)).Code);
            }
            Guid staffId;
            using (var context = database.NewContext())
            {
                var customer = new CustomerService(context).GetCustomer(customerId);
                // The unchanged person data of the customer are accepted as group staff.
                staffId = new GroupService(context).AddGroupStaff(new GroupStaffSaveDto
                {
                    StaffRoleCode = "Manager", Roles = new List<string>(), Staff = new StaffDto { Person = customer.Person.AdaptPersonDto() }
                }, users).Id;
                customer.ActiveCard.Card.DeactivatedDate = DateTimeOffset.UtcNow; // test data: the customer's one card deactivated
                context.ApplyChanges();
            }
            using (var context = database.NewContext())
            {
                var info = GroupAdapter.AdaptToGroupStaffDto(new GroupService(context).GetGroupStaff(staffId));
                Assert.True(info.IsCustomer);
                // The customer's only card is deactivated, so the staff view marks the person as a
                // customer but shows no card number.
                Assert.Null(info.CustomerCardNumber);
            }
        }
    }
}
