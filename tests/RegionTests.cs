/*
 * Checks region management against the shared test database in three units of work, so each check
 * reads stored data. The first unit builds a state with three child locations and a staff
 * responsible, adds two regions, and probes the duplicate-code and missing-region errors. The
 * second looks regions up by location, adapts one to its DTO and submits an edited copy. The third
 * confirms that the edit replaced the locations and responsibles and that a text search finds the
 * region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.GroupContext;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Domain.RegionContext;
using VallaLio.Solution.SmartLoyalty.Service.GroupContext;
using VallaLio.Solution.SmartLoyalty.Service.RegionContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class RegionTests
    {
        private readonly Database database;

        /// <summary>
        /// xUnit supplies the Database fixture shared by the "Database" collection, and tests in
        /// one collection do not run in parallel.
        /// </summary>
        public RegionTests(Database database)
        {
            this.database = database;
        }

        [Fact]
        public void RegionIsCreatedWithLocationsAndResponsiblesFoundByLocationAndModified()
        {
            int regionId, cordoba, salta, jujuy;
            using (var context = database.NewContext())
            {
                var state = new Location { Name = "Norte", LocationTypeCode = CodeConst.LocationType.State.Code };
                context.GetView<Location, int>().Add(state);
                // Saved at once so the state has an Id to become the parent of the three locations
                // below. The StateName check in the next unit of work expects those parent links
                // to be stored by a later save on this context.
                context.ApplyChanges();
                cordoba = FranchiseTests.NewLocation(context, "Córdoba");
                salta = FranchiseTests.NewLocation(context, "Salta");
                jujuy = FranchiseTests.NewLocation(context, "Jujuy");
                foreach (var id in new[] { cordoba, salta, jujuy })
                    context.GetView<Location, int>().Get(id).ParentLocationId = state.Id;

                var responsible = new GroupService(context).AddGroupStaff(new GroupStaffSaveDto
                {
                    StaffRoleCode = "Manager", Roles = new List<string>(), Staff = StaffTests.NewStaffDto("30999888")
                }, new InMemoryUserManagementService());

                var service = new RegionService(context);
                // The name is given with surrounding spaces, and the later lookups expect
                // "Noroeste".
                regionId = service.AddRegion(new RegionDto
                {
                    Code = "R-N", Name = " Noroeste ",
                    Locations = new List<RegionLocationDto> { new RegionLocationDto { LocationId = salta }, new RegionLocationDto { LocationId = jujuy } },
                    Responsibles = new List<RegionResponsibleDto> { new RegionResponsibleDto { GroupStaffId = responsible.Id } }
                }).Id;
                var other = service.AddRegion(new RegionDto
                {
                    Code = "R-C", Name = "Centro", Locations = new List<RegionLocationDto> { new RegionLocationDto { LocationId = cordoba } },
                    Responsibles = new List<RegionResponsibleDto>()
                });

                // Lower-case "r-n" must still collide with the stored "R-N".
                Assert.Equal(BusinessRulesCode.RegionExists.Code, Assert.Throws<BusinessRulesException>(() => service.AddRegion(new RegionDto
                {
                    Code = "r-n", Name = "x", Locations = new List<RegionLocationDto>(), Responsibles = new List<RegionResponsibleDto>()
                })).Code);
                Assert.Equal(BusinessRulesCode.RegionNotExists.Code, Assert.Throws<BusinessRulesException>(() => service.ModifyRegion(new RegionDto { Id = 999999, Name = "x" })).Code);
            }
            using (var context = database.NewContext())
            {
                var service = new RegionService(context);
                Assert.Equal(new[] { "Noroeste" }, service.GetRegionByLocationId(new List<int> { salta }).Select(r => r.Name));
                Assert.Equal(regionId, service.GetRegionLocationByLocationId(jujuy).RegionId);

                var dto = RegionAdapter.AdaptToRegionDto(service.GetRegion(regionId));
                // Locations come back ordered by name, Jujuy before Salta, and each carries the
                // name of its parent state.
                Assert.Equal(new[] { "Jujuy", "Salta" }, dto.Locations.Select(l => l.Name));
                Assert.Equal("Norte", dto.Locations.First().StateName);
                Assert.Equal("Pérez", dto.Responsibles.Single().GroupStaff.Staff.Person.LastName);

                dto.Locations.RemoveAll(l => l.LocationId == jujuy);
                dto.Locations.Single(l => l.LocationId == salta).Id = 0; // listed without its link's id
                // Córdoba already belongs to Centro. The third block expects only Noroeste for it,
                // so the modification moves the location to this region rather than sharing it.
                dto.Locations.Add(new RegionLocationDto { LocationId = cordoba });
                dto.Responsibles.Clear();
                service.ModifyRegion(dto);
            }
            using (var context = database.NewContext())
            {
                var service = new RegionService(context);
                var region = service.GetRegion(regionId);
                // Jujuy's link is gone, and Salta, sent with link Id 0, appears once rather than
                // twice. Both sides are sorted because link order is not under test.
                Assert.Equal(new[] { cordoba, salta }.OrderBy(i => i), region.Locations.Select(l => l.LocationId).OrderBy(i => i));
                Assert.Empty(region.Responsibles);
                Assert.Equal(new[] { "Noroeste" }, service.GetRegionByLocationId(new List<int> { cordoba }).Select(r => r.Name));
                // Counts regions whose searchable text contains "oroe": Noroeste matches and
                // Centro does not, giving 1.
                Assert.Equal(1, service.CountRegion(new FilterInfo { Spec = "FullSearch", Value = "oroe" }));
            }
        }
    }
}
