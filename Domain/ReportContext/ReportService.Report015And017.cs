/*
 * Builds two point reports in grams, promotional and non-promotional, from rows returned by typed
 * queries run through the domain service's Context. Each method runs its query once, then shapes
 * the same row list three ways: deduplicated dimension lists, one measure entry per row keyed by
 * dimension ids, and summed totals. Each method also records some of its inputs in InputData.
 * Report 015 groups by region only. Report 017 spans region, franchise group and branch office,
 * and filters by an optional date range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Compose;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;


namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    partial class ReportService : DomainService
    {
        /// <summary>
        /// Region-level report. The optional regionId and franchiseGroupId are handed to Query015
        /// unchanged. If no rows come back, every dimension and measure list is empty and both
        /// totals are written as "0".
        /// </summary>
        public Report015 GetReport015(int? regionId, Guid? franchiseGroupId)
        {
            // The query result is materialized with ToList once, so the several Select and Sum
            // passes below read the same rows instead of running the query again.
            List<Result015> data = Context.ExecuteQuery<Result015, Query015>(
                                                                    regionId,
                                                                     franchiseGroupId
                                                                     )
                                                                     .ToList();
            // Regions are deduplicated through EqualityRegion, while the measure lists keep one
            // entry per row, so a region appearing in several rows contributes several entries.
            // Totals are long sums of each column, formatted with the invariant culture so the
            // text does not depend on the server locale. Only regionId is recorded in InputData,
            // not franchiseGroupId.
            return new Report015
            {
                Dimensions =
                {
                   Region =
                   data.Select(r => new Region() 
                                                {
                                                    RegionId = r.RegionId,
                                                    RegionCode = r.RegionCode,
                                                    RegionName = r.RegionName,
                                                })
                                                .Distinct(new EqualityRegion())
                                                .ToList()
                },
                 Measures =
                {
                   PointsNoPromotionGrams =
                        data
                            .Select(pnpg => new OneDimension<int, long>()
                                                {                              
                                                  Id1 = pnpg.RegionId,
                                                  Value = pnpg.PointsNoPromotionGrams,
                                                })
                                                .ToList(),
                   
                   PointsPromotionGrams =
                        data
                            .Select(ppg => new OneDimension<int, long>()
                                                {                                   
                                                    Id1 = ppg.RegionId,
                                                    Value = ppg.PointsPromotionGrams,
                                                })
                                                .ToList(),
                },
                InputData = {
                            new KeyValuePair<string, string>(CodeConst.ReportAttribute.RegionId.Code, regionId.ToString()),
                            },
                ResultData = {
                               new KeyValuePair<string, string>(CodeConst.ReportAttribute.PointsNoPromotionTotalGrams.Code, data.Sum(r => r.PointsNoPromotionGrams).ToString(System.Globalization.CultureInfo.InvariantCulture)),
                               new KeyValuePair<string, string>(CodeConst.ReportAttribute.PointsPromotionTotalGrams.Code, data.Sum(r => r.PointsPromotionGrams).ToString(System.Globalization.CultureInfo.InvariantCulture))
                             },


            };
        }

        /// <summary>
        /// Branch-level report over an optional date range. A non-null toDate is moved to midnight
        /// at the start of the following day, so the whole of the chosen end day falls inside the
        /// range. For example, day D at 15:30 becomes day D+1 at 00:00.
        /// </summary>
        public Report017 GetReport017(int? regionId, Guid? franchiseGroupId, DateTimeOffset? sinceDate, DateTimeOffset? toDate)
        {
            // incluyo el siguiente dia a la fecha hasta
            DateTimeOffset? toDatePlusOne = toDate == null ? new DateTimeOffset?() : toDate.Value.AddDays(1).Date;

            // The query receives the widened upper bound, not the caller's toDate. Note that this
            // method runs Query018 and reads Result018 rows, not 017 types. A null sinceDate or
            // toDate is passed through as null.
            List<Result018> data = Context.ExecuteQuery<Result018, Query018>(
                                                                   regionId,
                                                                   franchiseGroupId,
                                                                   sinceDate,
                                                                   toDatePlusOne
                                                                   )
                                                                   .ToList();
            // The three dimension lists are each deduplicated with their own comparer; branch
            // offices also carry their state id and name from the row. In the measures, each row
            // becomes a region, franchise group, branch office triple with an int value. The int
            // Sum used for the totals throws OverflowException if the total exceeds the int range.
            // InputData keeps the caller's original toDate rather than the widened bound, and the
            // dates are formatted with the current culture.
            return new Report017
            {
                Dimensions =
                {
                    Region =
                                data.Select(r => new Region() { RegionId = r.RegionId, RegionCode = r.RegionCode, RegionName = r.RegionName })
                                    .Distinct(new EqualityRegion())
                                    .ToList(),
                    FranchiseGroup =
                                data.Select(f => new FranchiseGroup() { FranchiseGroupId = f.FranchiseGroupId, FranchiseGroupCode = f.FranchiseGroupCode, FranchiseGroupName = f.FranchiseGroupName, RegionId = f.RegionId })
                                    .Distinct(new EqualityFranchiseGroup())
                                    .ToList(),
                    BranchOffice =
                                data.Select(b => new BranchOffice() { RegionId = b.RegionId, BranchOfficeCode = b.BranchOfficeCode, BranchOfficeName = b.BranchOfficeName, BranchOfficeId = b.BranchOfficeId, FranchiseGroupId = b.FranchiseGroupId, StateId = b.StateBranchOfficeId, StateName = b.StateBranchOfficeName })
                                    .Distinct(new EqualityBranchOffice())
                                    .ToList()
                },
                Measures =
                {
                   PointsNoPromotionGrams =
                        data
                            .Select(pnpg => new ThreeDimension<int, Guid, Guid, int>()
                                                {                              
                                                    Id1 = pnpg.RegionId,
                                                    Id2 = pnpg.FranchiseGroupId,
                                                    Id3 = pnpg.BranchOfficeId,
                                                    Value = pnpg.PointsNoPromotionGrams,
                                                })
                                                .ToList(),

                   PointsPromotionGrams =
                        data
                            .Select(ppg => new ThreeDimension<int, Guid, Guid, int>()
                                                {                                   
                                                    Id1 = ppg.RegionId,
                                                    Id2 = ppg.FranchiseGroupId,
                                                    Id3 = ppg.BranchOfficeId,
                                                    Value = ppg.PointsPromotionGrams,
                                                })
                                                .ToList(),

                },
                InputData = {
                            new KeyValuePair<string, string>(CodeConst.ReportAttribute.RegionId.Code, regionId.ToString()),
                            new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString()),
                            new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString())
                            },
                
                ResultData = {
                               new KeyValuePair<string, string>(CodeConst.ReportAttribute.PointsNoPromotionTotalGrams.Code, data.Sum(r => r.PointsNoPromotionGrams).ToString(System.Globalization.CultureInfo.InvariantCulture)),
                               new KeyValuePair<string, string>(CodeConst.ReportAttribute.PointsPromotionTotalGrams.Code, data.Sum(r => r.PointsPromotionGrams).ToString(System.Globalization.CultureInfo.InvariantCulture))
                             },
            };
        }
    }
}
