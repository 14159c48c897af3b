/*
 * Builds a loyalty-points report per branch office for a date range, optionally narrowed to a
 * franchise group and a region. Three queries on the shared Context return per-branch point totals
 * for sales, exchanges and bonus-type subscriptions. Franchise, location and region services on
 * the same Context then load branch offices, locations and regions, which are cut down either to
 * the chosen region or to locations that hold a branch office. The report gets the branch offices
 * as dimensions, the three totals as measures, the input dates and a grand total of each measure.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using System.Data.Entity;
    using System.Data.SqlClient;
    using System.Collections.ObjectModel;
    using System.Globalization;

    using VallaLio.Seed.NLayer.Data;
    using VallaLio.Seed.NLayer.Domain;
    using VallaLio.Solution.SmartLoyalty.Code;
    using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
    using VallaLio.Solution.SmartLoyalty.Domain.Query;
    using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
    using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
    using VallaLio.Solution.SmartLoyalty.Domain.RegionContext;
    using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;
    using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
    using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;

    internal partial class ReportService : DomainService
    {

        public Report003 GetReport003(DateTimeOffset sinceDate, DateTimeOffset toDate, Guid? franchiseGroupId, int? regionId)
        {
            // sinceDate is cut to its midnight and the end bound moves to the next midnight, so
            // toDate at 15:30 on day 10 becomes 00:00 of day 11 and its whole day is inside the
            // range.
            var result004s = Context.ExecuteQuery<Result004, Query004>(sinceDate.Date, toDate.AddDays(1).Date, franchiseGroupId, regionId).ToList();
            var result005s = Context.ExecuteQuery<Result005, Query005>(sinceDate.Date, toDate.AddDays(1).Date, franchiseGroupId, regionId).ToList();

            // The subscription measure gets the same range and filters plus four fixed strings,
            // and is built only from what this query returns for them.
            var result009s = Context.ExecuteQuery<Result009, Query009>(sinceDate.Date, toDate.AddDays(1).Date, franchiseGroupId, regionId, "BonusByComplementaryDataForm", "BonusByExtraDataForm", "NewCustomer", "BonusByWebData").ToList();

            var franchiseService = new FranchiseService(Context);
            var locationService = new LocationService(Context);
            var regionService = new RegionService(Context);

            // The "Activated" filter with a null value is always sent; the franchise group filter
            // is added only when an id is given.
            var filterInfos = new List<FilterInfo>
            {
                new FilterInfo
                {
                    Spec = "Activated",
                    Value = null
                }
            };

            if (franchiseGroupId.HasValue)
            {
                filterInfos.Add(new FilterInfo
                {
                    Spec = "FranchiseGroup",
                    Value = franchiseGroupId.ToString()
                });
            }

            // Page 1 with int.MaxValue as page size loads every matching branch office in one
            // page, ordered by Code.
            var allBranchOffices = franchiseService.QueryBranchOffice(1, int.MaxValue, new List<SortInfo> 
                {
                    new SortInfo
                    {
                        Direction = OrderDirection.Ascending,
                        Field = "Code"
                    }
                }, filterInfos).ToList();

            // Only branch offices with an AddressId are kept, since the joins below read
            // bo.Address.LocationId.
            var branchOffices = allBranchOffices.Where(bo => !bo.AddressId.Equals(null)).ToList();

            // A page size of 10000 caps locations and regions, so anything past that count is not
            // loaded.
            var allLocations = locationService.QueryLocation(1, 10000, new Collection<SortInfo>
            {
                new SortInfo
                    {
                        Direction = OrderDirection.Ascending,
                        Field = "Name"
                    }
            },
            null)
            .ToList();
            
            var allRegions = regionService.QueryRegion(1, 10000, new Collection<SortInfo>
            {
                new SortInfo 
                {
                    Direction = OrderDirection.Ascending,
                    Field = "Name"
                }
            }, null)
            .ToList();

            if (regionId.HasValue)
            {
                // First throws InvalidOperationException if regionId is not among the loaded
                // regions. A branch office stays if its address location is one of the region's
                // locations, once per matching region location.
                branchOffices = allRegions.First(r => r.Id == regionId)
                           .Locations
                           .Join(branchOffices, rl => rl.LocationId, bo => bo.Address.LocationId, (rl, bo) => new { rl, bo })
                           .Where(a => a.rl.LocationId == a.bo.Address.LocationId)
                           .Select(a => a.bo)
                           .ToList();

                // Locations stay only if they are in the region and hold a remaining branch
                // office; one location with 3 branch offices appears 3 times.
                allLocations = allLocations
                                .Join(allRegions.First(r => r.Id == regionId).Locations, l => l.Id, rl => rl.LocationId, (l, rl) => new { l, rl })
                                .Join(branchOffices, a => a.l.Id, bo => bo.Address.LocationId, (a, bo) => new { a, bo })
                                .Where(a => a.a.l.Id == a.bo.Address.LocationId)
                                .Select(a => a.a.l)
                                .ToList();

                allRegions = allRegions.Where(r => r.Id == regionId).ToList();

            }
            else
            {
                // Without a region, a location is kept once for each branch office at it, so
                // duplicates occur here too.
                allLocations = allLocations
                            .Join(branchOffices, l => l.Id, bo => bo.Address.LocationId, (l, bo) => l)
                            .ToList();
                // Regions are looked up from the kept location ids, and Distinct relies on the
                // region type's equality.
                allRegions = regionService.GetRegionByLocationId(allLocations.Select(l => l.Id).ToList()).Distinct().ToList();
            }

            var report = new Report003();

            // Only Id and Code of each branch office go into the dimension.
            report.Dimensions.BranchOffice = branchOffices.Select(a => new VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension.BranchOffice { Id = a.Id, Code = a.Code }).ToList();
            // Measure rows are keyed by the BranchOfficeId the queries return and are not matched
            // against the dimension list above.
            report.Measures.PointsPerSale = result004s.Select(r => new OneDimension<Guid, int>{Id1 = r.BranchOfficeId, Value = r.TotalPoints}).ToList();
            report.Measures.PointsPerExchange = result005s.Select(r => new OneDimension<Guid, int> { Id1 = r.BranchOfficeId, Value = r.TotalPoints }).ToList();
            report.Measures.TotalPointsSubscription = result009s.Select(r => new OneDimension<Guid, int> { Id1 = r.BranchOfficeId, Value = r.TotalPoints }).ToList();
            // The dates are stored as given, not truncated, formatted with the invariant culture.
            report.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString(CultureInfo.InvariantCulture)));
            report.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString(CultureInfo.InvariantCulture)));

            // Grand totals sum every query row; an empty result gives "0".
            report.ResultData.Add(new KeyValuePair<string,string>(CodeConst.ReportAttribute.SalesPointsTotal.Code, result004s.Sum(r => r.TotalPoints).ToString(CultureInfo.InvariantCulture)));
            report.ResultData.Add(new KeyValuePair<string,string>(CodeConst.ReportAttribute.ExchangePointsTotal.Code, result005s.Sum(r => r.TotalPoints).ToString(CultureInfo.InvariantCulture)));
            report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SubscriptionPointsTotal.Code, result009s.Sum(r => r.TotalPoints).ToString(CultureInfo.InvariantCulture)));
            return report;
        }
    }
}
