/*
 * Exercises PromotionService from end to end: adding promotions with groups, details and apply
 * rules, modifying, activating and deactivating them, the business-rule error codes, the query
 * filters, and the lookups for a branch office, a point of sale and a customer. Small helpers
 * build the inputs: NewPromotionDto gives a promotion valid all day for 30 days from today, Apply
 * builds one include or exclude rule, and NewActive adds and then activates. Each test works
 * through fresh contexts in sequence, carrying ids in locals or a dictionary keyed by a short
 * label. Helpers from the franchise, staff and customer tests create the surrounding offices,
 * staff and customers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Seed.CodeTable;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CalendarContext;
using VallaLio.Solution.SmartLoyalty.Domain.CardContext;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Domain.PromotionContext;
using VallaLio.Solution.SmartLoyalty.Domain.RegionContext;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;
using VallaLio.Solution.SmartLoyalty.Service.CalendarContext;
using VallaLio.Solution.SmartLoyalty.Service.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Service.PromotionContext;
using VallaLio.Solution.SmartLoyalty.Service.RegionContext;
using VallaLio.Solution.SmartLoyalty.Service.SaleContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class PromotionTests
    {
        private readonly Database database;
        /// <summary>
        /// An in-memory user store, one per test-class instance. Franchise groups, staff and
        /// customers created here register their users in it.
        /// </summary>
        private readonly InMemoryUserManagementService users = new InMemoryUserManagementService();

        public PromotionTests(Database database)
        {
            this.database = database;
        }

        internal static PromotionDto NewPromotionDto(string name, params PromotionApplyDto[] applies)
        {
            // With the defaults, minutes 0 to 1439 cover the whole day and every weekday and
            // holidays are allowed. Points are 50, price is 120, and the promotion runs from today
            // to today plus 30 days (UTC). Called with no applies, it gives an empty apply list.
            return new PromotionDto
            {
                Name = name, Description = " dos por uno ", Points = 50, Price = 120m, ValidSinceDate = DateTime.UtcNow.Date, ValidToDate = DateTime.UtcNow.Date.AddDays(30),
                ValidSinceMinute = 0, ValidToMinute = 1439, Sunday = true, Monday = true, Tuesday = true, Wednesday = true, Thursday = true, Friday = true, Saturday = true, Holiday = true,
                Groups = new List<PromotionGroupDto>(), PromotionApplyDtos = applies.ToList()
            };
        }

        private static PromotionApplyDto Apply(CodeItem type, bool include, Guid? office = null, Guid? group = null, int? location = null, int? region = null)
        {
            // Each id given becomes a DTO that carries only that Id, and the others stay null.
            // Include false turns the rule into an exclusion.
            return new PromotionApplyDto
            {
                Type = type.Code, Include = include, ActivatedDate = DateTimeOffset.UtcNow,
                BranchOffice = office.HasValue ? new BranchOfficeDto { Id = office.Value } : null,
                FranchiseGroup = group.HasValue ? new FranchiseGroupDto { Id = group.Value } : null,
                Location = location.HasValue ? new LocationDto { Id = location.Value } : null,
                Region = region.HasValue ? new RegionDto { Id = region.Value } : null
            };
        }

        private static int NewActive(PromotionService service, PromotionDto dto)
        {
            var promotion = service.AddPromotion(dto);
            // Activation needs only the Id. The rest of the DTO is left empty.
            service.ActivatePromotion(new PromotionDto { Id = promotion.Id });
            return promotion.Id;
        }

        private static int NewLocation(DataContext context, string name, CodeItem type, int? parentId)
        {
            // The name is also used as the code. The parent id builds the country, state and city
            // chain.
            var location = new Location { Name = name, Code = name, LocationTypeCode = type.Code, ParentLocationId = parentId };
            context.GetView<Location, int>().Add(location);
            context.ApplyChanges();
            return location.Id;
        }

        private static int NewProduct(DataContext context, string name)
        {
            // The product and a new group, reached through the navigation property, are saved by
            // one ApplyChanges.
            var product = new Product { Name = name, Points = 5, ForSale = true, ProductGroup = new ProductGroup { Name = "Promo " + name, Description = name } };
            context.GetView<Product, int>().Add(product);
            context.ApplyChanges();
            return product.Id;
        }

        [Fact]
        public void PromotionIsAddedWithGroupsAndAppliesModifiedActivatedDeactivatedFoundPagedAndCounted()
        {
            int promotionId, coffee, tea;
            Guid groupId, officeId;
            using (var context = database.NewContext())
            {
                groupId = FranchiseTests.NewGroup(context, users, "FG-J28").Id;
                officeId = FranchiseTests.NewOffice(context, groupId, "BO-J28").Id;
                var city = FranchiseTests.NewLocation(context, "Tandil J28");
                coffee = NewProduct(context, "Café J28a");
                tea = NewProduct(context, "Té J28a");

                // Three rules: include the office, include the whole franchise group, and exclude
                // the city.
                var dto = NewPromotionDto(" desayuno J28a ", Apply(CodeConst.PromotionApplyTypeTable.BranchOffice, true, office: officeId),
                    Apply(CodeConst.PromotionApplyTypeTable.FranchiseGroup, true, group: groupId), Apply(CodeConst.PromotionApplyTypeTable.Location, false, location: city));
                // One group: two coffees at 60 each.
                dto.Groups.Add(new PromotionGroupDto { Amount = 2, UnitPrice = 60m, Details = new List<PromotionDetailDto> { new PromotionDetailDto { ArticleId = coffee } } });
                promotionId = new PromotionService(context).AddPromotion(dto).Id;
            }
            using (var context = database.NewContext())
            {
                var service = new PromotionService(context);
                // The adapter turns the stored entity back into a DTO. The test edits that DTO and
                // sends it back as a modification.
                var dto = PromotionAdapter.AdaptToPromotionDto(service.GetPromotion(promotionId));
                // The name " desayuno J28a " is stored trimmed and with a capital first letter.
                Assert.Equal("Desayuno J28a", dto.Name);
                Assert.Equal(3, dto.PromotionApplyDtos.Count);

                var region = new RegionService(context).AddRegion(new RegionDto { Code = "R-J28", Name = "Sur", Locations = new List<RegionLocationDto>(), Responsibles = new List<RegionResponsibleDto>() });
                dto.Name = "desayuno largo J28a";
                dto.Groups.Single().Amount = 3;
                dto.Groups.Single().Details = new List<PromotionDetailDto> { new PromotionDetailDto { ArticleId = tea } };
                dto.Groups.Add(new PromotionGroupDto { Amount = 1, UnitPrice = 10m, Details = new List<PromotionDetailDto> { new PromotionDetailDto { ArticleId = coffee } } });
                dto.PromotionApplyDtos.RemoveAll(a => a.Type == CodeConst.PromotionApplyTypeTable.FranchiseGroup.Code);
                dto.PromotionApplyDtos.Add(Apply(CodeConst.PromotionApplyTypeTable.Region, true, region: region.Id));
                // Sending the DTO back replaces the groups and apply rules: the first group now
                // has 3 teas, a 1-coffee group is added, the group rule is dropped and a region
                // rule is added.
                service.ModifyPromotion(dto);
            }
            using (var context = database.NewContext())
            {
                var service = new PromotionService(context);
                var promotion = service.GetPromotion(promotionId);
                Assert.Equal("Desayuno largo J28a", promotion.Name);
                // Order is not guaranteed, so the amounts are sorted before comparing.
                Assert.Equal(new[] { 1, 3 }, promotion.Groups.Select(g => g.Amount).OrderBy(a => a));
                Assert.Equal(tea, promotion.Groups.Single(g => g.Amount == 3).Details.Single().ArticleId);
                Assert.Equal(2, service.CountPromotionGroup(promotionId));
                Assert.Equal(1, service.CountPromotionDetail(promotion.Groups.First().Id));
                var dto = PromotionAdapter.AdaptToPromotionDto(promotion);
                Assert.Equal(new[] { "BranchOffice", "Location", "Region" }, dto.PromotionApplyDtos.Select(a => a.Type).OrderBy(t => t));
                // The entity's AppliesTo holds 6 rows, although only three apply types come back
                // through the adapter.
                Assert.Equal(6, promotion.AppliesTo.Count);

                dto.PromotionApplyDtos.RemoveAll(a => a.Type == CodeConst.PromotionApplyTypeTable.Location.Code);
                dto.Tags = "desayuno J28";
                // ModifyPromotionApplies drops the location rule, and it also saves Tags, which
                // the tag search below relies on.
                service.ModifyPromotionApplies(dto);
                Assert.True(service.ActivatePromotion(new PromotionDto { Id = promotionId }));
                // A second promotion matching "J28a" gives the paging checks two rows.
                service.AddPromotion(NewPromotionDto("merienda J28a"));
            }
            using (var context = database.NewContext())
            {
                var service = new PromotionService(context);
                var promotion = service.GetPromotion(promotionId);
                Assert.Equal(new[] { "BranchOffice", "Region" }, PromotionAdapter.AdaptToPromotionDto(promotion).PromotionApplyDtos.Select(a => a.Type).OrderBy(t => t));
                Assert.NotNull(promotion.ActivatedDate);

                var filter = new FilterInfo { Spec = "FullSearch", Value = "J28a" };
                var byName = new List<SortInfo> { new SortInfo { Field = "Name", Direction = OrderDirection.Descending } };
                Assert.Equal(2, service.CountPromotion(filter));
                // Sorted by name descending, "Merienda" comes before "Desayuno", so page 1 and
                // page 2 of size 1 each hold one of them.
                Assert.Equal("Merienda J28a", service.QueryPromotion(1, 1, byName, filter).Single().Name);
                Assert.Equal("Desayuno largo J28a", service.QueryPromotion(2, 1, byName, filter).Single().Name);
                // The tag search matches "desayuno J28" even when written with different case.
                Assert.Equal(promotionId, service.QueryPromotion(1, 10, byName, new FilterInfo { Spec = "SpecPromotionByTag", Value = "DESAYUNO j28" }).Single().Id);
                // The promotion added after this one has a higher Id.
                Assert.True(service.GetMaxPromotionId() > promotionId);

                var deactivation = PromotionAdapter.AdaptToPromotionDto(promotion);
                deactivation.DeactivatedDate = DateTimeOffset.UtcNow;
                deactivation.DeactivateNote = " vencida ";
                // Deactivation needs a date and a note. The note " vencida " is stored as
                // "Vencida", trimmed and capitalized like names.
                Assert.True(service.DeactivatePromotion(deactivation));
                Assert.Equal("Vencida", service.GetPromotion(promotionId).DeactivateNote);
            }
        }
   
        [Fact]
        public void PromotionRulesAnswerWithTheirErrors()
        {
            using (var context = database.NewContext())
            {
                var service = new PromotionService(context);
                // Runs a call, requires a BusinessRulesException and returns its code, so each
                // rule is checked in one line.
                Func<Action, string> code = call => Assert.Throws<BusinessRulesException>(call).Code;
                var today = DateTime.UtcNow.Date;

                var dto = NewPromotionDto("reglas J28r");
                dto.ValidSinceDate = today.AddDays(-1);
                // A start date of yesterday is refused on add.
                Assert.Equal(BusinessRulesCode.PromotionSinceDateMinorToday.Code, code(() => service.AddPromotion(dto)));
                dto.ValidSinceDate = dto.ValidToDate;
                // The start is moved to equal the end (today + 30), and that is refused too. The
                // end must be strictly after the start.
                Assert.Equal(BusinessRulesCode.PromotionToDateMinorSinceDate.Code, code(() => service.AddPromotion(dto)));

                var unknown = NewPromotionDto("nadie J28r");
                // int.MaxValue matches no promotion, so all four operations report
                // PromotionNotExists.
                unknown.Id = int.MaxValue;
                foreach (Action call in new Action[] { () => service.ModifyPromotion(unknown), () => service.ModifyPromotionApplies(unknown), () => service.ActivatePromotion(unknown), () => service.DeactivatePromotion(unknown) })
                    Assert.Equal(BusinessRulesCode.PromotionNotExists.Code, code(call));

                dto = NewPromotionDto("reglas J28r");
                dto.Id = service.AddPromotion(dto).Id;
                // A promotion that was never activated cannot be deactivated.
                Assert.Equal(BusinessRulesCode.PromotionCanNotDeactivate.Code, code(() => service.DeactivatePromotion(dto)));
                dto.DeactivateNote = null;
                dto.DeactivatedDate = DateTimeOffset.UtcNow;
                // Given a date but no note, the note error is reported even though the promotion
                // is still inactive.
                Assert.Equal(BusinessRulesCode.PromotionDeactivateNote.Code, code(() => service.DeactivatePromotion(dto)));
                dto.DeactivatedDate = null;

                dto.ValidSinceDate = today.AddDays(-1);
                Assert.Equal(BusinessRulesCode.PromotionSinceDateMinorToday.Code, code(() => service.ModifyPromotion(dto)));
                dto.ValidSinceDate = today;
                dto.ValidToDate = today;
                // Modification applies the same date rules as add: a start of yesterday, then a
                // start equal to the end, are refused.
                Assert.Equal(BusinessRulesCode.PromotionToDateMinorSinceDate.Code, code(() => service.ModifyPromotion(dto)));
                dto.ValidToDate = today.AddDays(30);

                Assert.True(service.ActivatePromotion(dto));
                // Activating twice is refused with PromotionActivated.
                Assert.Equal(BusinessRulesCode.PromotionActivated.Code, code(() => service.ActivatePromotion(dto)));
                dto.ValidSinceDate = today.AddDays(1);
                // Once active, the start date cannot be moved, even one day forward.
                Assert.Equal(BusinessRulesCode.PromotionSinceDateCanNotBeModified.Code, code(() => service.ModifyPromotion(dto)));
                dto.ValidSinceDate = today;
                dto.DeactivateNote = "baja";
                // A note alone is enough to deactivate. After that, activation is refused with
                // PromotionCanNotActivate.
                Assert.True(service.DeactivatePromotion(dto));
                Assert.Equal(BusinessRulesCode.PromotionCanNotActivate.Code, code(() => service.ActivatePromotion(dto)));

                // a promotion whose validity has passed
                var expired = NewPromotionDto("vencida J28r");
                var promotion = service.AddPromotion(expired);
                expired.Id = promotion.Id;
                // The dates are changed on the tracked entity and saved directly, so a promotion
                // ending ten days ago exists without passing the service's date checks.
                promotion.ValidSinceDate = today.AddDays(-20);
                promotion.ValidToDate = expired.ValidToDate = today.AddDays(-10);
                context.ApplyChanges();
                Assert.Equal(BusinessRulesCode.PromotionExpired.Code, code(() => service.ActivatePromotion(expired)));
                expired.ValidSinceDate = promotion.ValidSinceDate;
                expired.ValidToDate = today.AddDays(5);
                // The start is kept at its stored value, so only moving an expired end to today +
                // 5 is under test, and that is refused.
                Assert.Equal(BusinessRulesCode.PromotionExpiredCanNotExtendVigency.Code, code(() => service.ModifyPromotion(expired)));
            }
        }

        [Fact]
        public void PromotionsAreFilteredByAvailabilityActivationAndList()
        {
            // Filters take a time zone in serialized form. UTC is used for all queries here.
            var utc = TimeZoneInfo.Utc.ToSerializedString();
            var ids = new Dictionary<string, int>();
            int lastDayId;
            using (var context = database.NewContext())
            {
                var service = new PromotionService(context);
                // This promotion is kept out of ids, so the found lists below never include it and
                // only the separate check at 432 sees it.
                var lastDay = service.GetPromotion(NewActive(service, NewPromotionDto("último día J28g")));
                lastDay.ValidToDate = lastDay.ValidSinceDate; // test data: today is its last day
                context.ApplyChanges();
                lastDayId = lastDay.Id;
                ids["active"] = NewActive(service, NewPromotionDto("activa J28f"));
                // Added but never activated.
                ids["pending"] = service.AddPromotion(NewPromotionDto("pendiente J28f")).Id;
                var tomorrow = NewPromotionDto("mañana J28f");
                // Starts tomorrow but is activated today.
                tomorrow.ValidSinceDate = tomorrow.ValidSinceDate.AddDays(1);
                ids["tomorrow"] = NewActive(service, tomorrow);
                var ended = NewPromotionDto("baja J28f");
                ids["ended"] = NewActive(service, ended);
                ended.Id = ids["ended"];
                ended.DeactivateNote = "fin";
                // Activated, then deactivated with a note.
                service.DeactivatePromotion(ended);
            }
            using (var context = database.NewContext())
            {
                var service = new PromotionService(context);
                // Fetches up to 1000 rows, keeps only this test's promotions, maps each Id back to
                // its label and sorts the labels, so rows from other tests do not matter.
                Func<string, string, IEnumerable<string>> found = (spec, value) => service.QueryPromotion(1, 1000, new List<SortInfo>(), new FilterInfo { Spec = spec, Value = value })
                    .Where(p => ids.ContainsValue(p.Id)).Select(p => ids.Single(i => i.Value == p.Id).Key).OrderBy(k => k);
                // "Available" keeps the activated, not-deactivated ones, including the one not yet
                // started.
                Assert.Equal(new[] { "active", "tomorrow" }, found("Available", utc));
                // "AvailableNotActive" returns every promotion here except the deactivated one,
                // including the one already active.
                Assert.Equal(new[] { "active", "pending", "tomorrow" }, found("AvailableNotActive", utc));
                // This filter keeps only the promotion that starts today and has not been
                // activated. The one starting tomorrow is activated and is left out.
                Assert.Equal(new[] { "pending" }, found("StartingVigencyAndNotActive", utc));
                // Only the promotion that is both activated and already in its validity period is
                // kept.
                Assert.Equal(new[] { "active" }, found("AvailableActiveAndVigency", utc));
                Assert.Contains(service.QueryPromotion(1, 1000, new List<SortInfo>(), new FilterInfo { Spec = "AvailableActiveAndVigency", Value = utc }), p => p.Id == lastDayId); // all its last day
                // ListPromotion takes comma-separated ids and returns them even when deactivated.
                Assert.Equal(new[] { "active", "ended" }, found("ListPromotion", ids["active"] + "," + ids["ended"]));
                // Four names end in "J28f". The last-day promotion uses "J28g" and does not match.
                Assert.Equal(4, service.CountPromotion(new FilterInfo { Spec = "FullSearch", Value = "J28f" }));
            }
        }

        [Fact]
        public void PromotionsValidNowAreFoundForABranchOfficeAPointOfSaleAndACustomer()
        {
            var utc = TimeZoneInfo.Utc.ToSerializedString();
            var now = DateTime.UtcNow;
            // For example, at 10:15 UTC nowMins is 615, the later window starts at minute 735
            // (12:15) and ends at 765 (12:45), so it is not open now.
            int nowMins = now.Hour * 60 + now.Minute, laterSince = (nowMins + 120) % 1440, laterTo = laterSince + 30;
            var type = CodeConst.PromotionApplyTypeTable.BranchOffice;
            var ids = new Dictionary<string, int>();
            Guid officeId;
            string enrolledBy;
            int coffee;
            using (var context = database.NewContext())
            {
                var groupId = FranchiseTests.NewGroup(context, users, "FG-J29").Id;
                var country = NewLocation(context, "País J29a", CodeConst.LocationType.Country, null);
                var state = NewLocation(context, "Provincia J29a", CodeConst.LocationType.State, country);
                var city = NewLocation(context, "Ciudad J29a", CodeConst.LocationType.City, state);
                // The office is addressed in the city, which belongs to the state, the country and
                // the region below. Location and region rules reach it through this address.
                officeId = new FranchiseService(context).AddBranchOffice(new BranchOfficeDto
                {
                    Code = "BO-J29", Name = "centro", FranchiseGroupId = groupId, Phones = new List<PhoneDto>(),
                    Address = new AddressDto { Street = "rivadavia", StreetNumber = "1", LocationId = city }
                }).Id;
                // A second office in the same group, used by a promotion that must not appear for
                // the first office.
                var otherOffice = FranchiseTests.NewOffice(context, groupId, "BO-J29X").Id;
                var region = new RegionService(context).AddRegion(new RegionDto { Code = "R-J29", Name = "Este", Locations = new List<RegionLocationDto> { new RegionLocationDto { LocationId = city } }, Responsibles = new List<RegionResponsibleDto>() });
                // The staff member's user name is later used to record who enrolled the customer.
                enrolledBy = users.GetUser(StaffTests.NewFranchiseStaff(context, users, groupId, "29029001").UserId.Value).UserName;
                coffee = NewProduct(context, "Café J29a");

                var service = new PromotionService(context);
                var office = NewPromotionDto("oficina J29a", Apply(type, true, office: officeId));
                office.Groups.Add(new PromotionGroupDto { Amount = 2, UnitPrice = 60m, Details = new List<PromotionDetailDto> { new PromotionDetailDto { ArticleId = coffee } } });
                ids["office"] = NewActive(service, office);
                // Includes the whole group but excludes this office, so the exclusion must win for
                // this office.
                ids["excluded"] = NewActive(service, NewPromotionDto("excluida J29a", Apply(CodeConst.PromotionApplyTypeTable.FranchiseGroup, true, group: groupId), Apply(type, false, office: officeId)));
                ids["state"] = NewActive(service, NewPromotionDto("provincia J29a", Apply(CodeConst.PromotionApplyTypeTable.Location, true, location: state)));
                ids["region"] = NewActive(service, NewPromotionDto("región J29a", Apply(CodeConst.PromotionApplyTypeTable.Region, true, region: region.Id)));
                var countryDto = NewPromotionDto("país J29a", Apply(CodeConst.PromotionApplyTypeTable.Location, true, location: country));
                countryDto.ValidToDate = now.Date.AddDays(60);
                ids["country"] = NewActive(service, countryDto);
                ids["other"] = NewActive(service, NewPromotionDto("otra J29a", Apply(type, true, office: otherOffice)));
                // A rule that only excludes the city, with nothing included.
                ids["city"] = NewActive(service, NewPromotionDto("ciudad J29a", Apply(CodeConst.PromotionApplyTypeTable.Location, false, location: city)));
                var later = NewPromotionDto("tarde J29a", Apply(type, true, office: officeId));
                later.ValidSinceMinute = laterSince;
                later.ValidToMinute = laterTo;
                ids["later"] = NewActive(service, later);
                var workday = NewPromotionDto("laborable J29a", Apply(type, true, office: officeId));
                workday.Holiday = false;
                // Not valid on holidays, so it disappears once today is a holiday.
                ids["workday"] = NewActive(service, workday);
                var special = NewPromotionDto("especial J29a", Apply(type, true, office: officeId));
                special.CustomerSpecial = true;
                special.EnabledForCustomer = 3;
                ids["special"] = NewActive(service, special);
                special.Name = "única J29a";
                special.EnabledForCustomer = 1;
                // The same DTO is added again under a new name, allowing one use per customer
                // instead of three.
                ids["once"] = NewActive(service, special);
                // Added but never activated.
                ids["inactive"] = service.AddPromotion(NewPromotionDto("inactiva J29a", Apply(type, true, office: officeId))).Id;
            }

            // Marks today as a holiday. It is added inside the try and removed in the finally, so
            // the shared calendar does not keep it.
            var holiday = new CalendarDto { CalendarDate = now.Date, CalendarDateType = CodeConst.CalendarDateType.Holiday.Code, HolidayNote = "Feriado J29a" };
            using (var context = database.NewContext())
            {
                var service = new PromotionService(context);
                var active = new FilterInfo { Spec = "Active", Value = utc };
                Func<IEnumerable<string>> forOffice = () => service.QueryPromotion(1, 1000, new List<SortInfo>(), active, officeId)
                    .Select(p => ids.Single(i => i.Value == p.Id).Key).OrderBy(k => k);
                // Only these five apply to the office now. Excluded, other, city, later (outside
                // its window), the two customer-special ones and the inactive one are all missing.
                Assert.Equal(new[] { "country", "office", "region", "state", "workday" }, forOffice());
                // The page size of 5 limits the result even when more active promotions exist.
                Assert.Equal(5, service.QueryPromotion(1, 5, new List<SortInfo> { new SortInfo { Field = "Id", Direction = OrderDirection.Descending } }, active, officeId).Count());

                // a time zone in daylight saving time, two hours ahead of its base offset: the later promotion's window is now there
                var summer = TimeZoneInfo.CreateCustomTimeZone("Verano J29", TimeSpan.Zero, "Verano J29", "Verano J29", "Verano J29", new[]
                {
                    TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue.Date, DateTime.MaxValue.Date, TimeSpan.FromHours(2),
                        TimeZoneInfo.TransitionTime.CreateFixedDateRule(DateTime.MinValue, 1, 1), TimeZoneInfo.TransitionTime.CreateFixedDateRule(DateTime.MinValue.AddDays(1).AddTicks(-10000), 12, 31))
                });
                // Here the local time is UTC plus 2 hours, so at 10:15 UTC the local minute is
                // 735, which equals laterSince.
                Assert.Contains(service.QueryPromotion(1, 1000, new List<SortInfo>(), new FilterInfo { Spec = "Active", Value = summer.ToSerializedString() }, officeId), p => p.Id == ids["later"]);

                var calendar = new CalendarService(context);
                var day = calendar.AddCalendar(holiday);
                try
                {
                    // With today a holiday, the workday promotion drops out.
                    Assert.Equal(new[] { "country", "office", "region", "state" }, forOffice());

                    // the point of sale takes the promotions valid from now on, with their windows and days, and the holidays
                    var pos = service.GetPromotionValidSinceDateForPos(now, nowMins, null, null, null, null).Where(r => ids.ContainsValue(r.PromotionId)).ToList();
                    // The rows repeat a promotion for each group, so distinct ids are counted:
                    // eleven of the twelve labeled promotions come back.
                    Assert.Equal(ids.Count - 1, pos.Select(r => r.PromotionId).Distinct().Count());
                    var row = pos.Single(r => r.PromotionId == ids["office"]);
                    // Each row carries its group's amount and unit price: 2 and 60 for the office
                    // promotion.
                    Assert.Equal(new int?[] { 2, 60 }, new int?[] { row.GroupAmount, (int?)row.GroupUnitPrice });
                    Assert.Equal(laterSince, pos.Single(r => r.PromotionId == ids["later"]).ValidSinceMinute);
                    // The workday promotion is still returned, with its Holiday flag false.
                    Assert.False(pos.Single(r => r.PromotionId == ids["workday"]).Holiday);
                    // The date is given as yyyy-MM-dd text. Forty days ahead, only the country
                    // promotion (valid 60 days) is still in its period.
                    Assert.Equal(new[] { ids["country"] }, service.GetPromotionValidSinceDateForPos(now, nowMins, now.Date.AddDays(40).ToString("yyyy-MM-dd"), "", "", "")
                        .Select(r => r.PromotionId).Where(ids.ContainsValue));
                    Func<int, IEnumerable<int>> inMinute = m => service.GetPromotionValidSinceDateForPos(now, nowMins, null, null, m.ToString(), m.ToString()).Select(r => r.PromotionId);
                    Assert.Contains(ids["later"], inMinute(laterTo));
                    // Minutes are passed as text. The window's last minute matches and the next
                    // does not, so the end minute is inclusive.
                    Assert.DoesNotContain(ids["later"], inMinute(laterTo + 1));
                    Assert.Contains(calendar.QueryCalendarSince(now), c => c.HolidayNote == "Feriado J29a");
                }
                finally
                {
                    // Runs even when an assertion fails, so the holiday row never outlives the
                    // test.
                    context.GetView<Calendar, int>().Remove(day);
                    context.ApplyChanges();
                }
            }
            using (var context = database.NewContext())
            {
                var card = Cards.NewNumber();
                var customer = new CustomerService(context).AddCustomer(CustomerRegistrationTests.NewCustomerDto("29029002", card, "BO-J29", enrolledBy), users);
                context.ApplyChanges();
                // The registered customer uses "special" twice and "once" once in a single sale.
                new SaleService(context).AddSale(new SaleAddDto
                {
                    BranchOfficeId = officeId, CustomerId = customer.Id, CardNumber = card,
                    Detail = new List<SaleDetailDto> { new SaleDetailDto { ArticleId = coffee, Amount = 1 } },
                    SalePromotions = new[] { "special", "special", "once" }.Select(k => new SalePromotionDto { Id = Guid.NewGuid(), PromotionId = ids[k] }).ToList()
                });
                var heldCard = Cards.NewNumber();
                new CardService(context).AddCardPendingAffiliate(heldCard, "DNI", "29029003", officeId);
                // A sale from a card pending affiliation, identified by document type and number
                // instead of a customer id, using "special" once.
                new SaleService(context).AddSale(new SaleAddDto
                {
                    BranchOfficeId = officeId, CardNumber = heldCard, CustomerUidCode = "DNI", CustomerUidSerie = "29029003",
                    Detail = new List<SaleDetailDto>(), SalePromotions = new List<SalePromotionDto> { new SalePromotionDto { Id = Guid.NewGuid(), PromotionId = ids["special"] } }
                });
                // a gift the customer won, as CampaignService.AssignGift records it
                context.GetView<CustomerPromotion, int>().Add(new CustomerPromotion { CustomerId = customer.Id, PromotionId = ids["office"], ValidSinceDate = now.Date, ValidToDate = now.Date.AddDays(7), ActivatedDate = DateTimeOffset.UtcNow });
                context.ApplyChanges();
            }
            using (var context = database.NewContext())
            {
                // Returns promotion id to uses left for the customer at this office.
                var available = new PromotionService(context).PromotionCustomerByAvailability("DNI", "29029002", officeId, utc);
                Func<Dictionary<int, int>, IEnumerable<string>> names = d => d.Where(a => ids.ContainsValue(a.Key)).Select(a => ids.Single(i => i.Value == a.Key).Key + ":" + a.Value).OrderBy(k => k);
                // For example, special allows 3 and was used twice, leaving 1. Once allows 1 and
                // was used, leaving 0. The gift adds the office promotion with 1.
                Assert.Equal(new[] { "office:1", "once:0", "special:1" }, names(available));
                // a card holder not yet registered: the sales of the pending affiliation count
                Assert.Equal(new[] { "once:1", "special:2" }, names(new PromotionService(context).PromotionCustomerByAvailability("DNI", "29029003", officeId, utc)));
            }
        }
    }
}
