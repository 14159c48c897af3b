/*
 * Builds three report objects, each from the rows of one query run through Context with the
 * caller's date range and optional filters. Each method lists the distinct promotions or exchange
 * options and branch offices found in the rows as dimensions, and projects every row into a
 * measure keyed by branch office id and option or promotion id. Each then records the requested
 * dates as input data and a single total as result data. The rows are materialised once with
 * ToList, and every projection reads that same list.
 */
using VallaLio.Seed.NLayer.Data;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Compose;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SvcRep = VallaLio.Solution.SmartLoyalty.Service.ReportContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    partial class ReportService : DomainService
    {
        #region Report012

        /// <summary>
        /// Returns one exchange record per query row. The measure list is not deduplicated, so its
        /// length always equals the total stored in ResultData.
        /// </summary>
        public SvcRep.Report.Report012 GetReport012(DateTimeOffset sinceDate, DateTimeOffset toDate, Guid? franchiseGroupId, int? regionId)
        {
            // Only the calendar date of sinceDate is passed, and the upper bound is midnight
            // starting the day after toDate, so records from the whole toDate day can fall in
            // range. For example, a toDate of the 10th at 14:30 becomes the 11th at 00:00. The
            // Date property drops both the time of day and the offset.
            var rows = Context.ExecuteQuery<Result011, Query011>(sinceDate.Date, toDate.AddDays(1).Date, franchiseGroupId, regionId).ToList();

            // Distinct relies on the given comparers, so which rows count as the same option or
            // branch office is decided by those classes and not by reference equality.
            SvcRep.Report.Report012 report012 = new SvcRep.Report.Report012
            {
                // Config dimensions list
                Dimensions =
                {
                    Exchange = rows.Select(r => new ExchangeOption
                    {
                        ExchangeOptionName = r.ExchangeOptionName,
                        ExchangeOptionId = r.ExchangeOptionId

                    }).Distinct(new EqualityExchangeOption()).ToList(),
                    BranchOffice = rows.Select(r => new BranchOffice
                    {
                        BranchOfficeId = r.BranchOfficeId,
                        BranchOfficeCode = r.BranchOfficeCode,
                        BranchOfficeName = r.BranchOfficeName,
                        FranchiseGroupId = r.FranchiseGroupId,
                        FranchiseGroupCode = r.FranchiseGroupCode,
                        FranchiseGroupName = r.FranchiseGroupName,
                        RegionId = r.RegionId,
                        RegionName = r.RegionName,
                        StateId = r.ParentLocationId,
                        StateName = r.ParentLocationName,
                        LocationId = r.LocationId,
                        LocationName = r.LocationName,
                    }).Distinct(new EqualityBranchOffice()).ToList()
                },

                // Config measure list
                Measures =
                {
                    ExchangeDate = rows.Select(r => new TwoDimension<Guid, int, DateTimeOffset>
                    {
                        Id1 = r.BranchOfficeId,
                        Id2 = r.ExchangeOptionId,
                        Value = r.ExchangeDate

                    }).ToList()
                }
            };

            // The caller's original sinceDate and toDate are echoed, including their time and
            // offset, not the truncated or shifted bounds sent to the query.
            report012.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString(CultureInfo.InvariantCulture)));
            report012.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString(CultureInfo.InvariantCulture)));

            // Config result
            report012.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ExchangesCountTotal.Code, rows.Count().ToString(CultureInfo.InvariantCulture)));

            return report012;
        }

        #endregion

        #region Report013

        /// <summary>
        /// Works like GetReport012 but over promotion records, has no region filter, and fills
        /// fewer branch office fields.
        /// </summary>
        public SvcRep.Report.Report013 GetReport013(DateTimeOffset sinceDate, DateTimeOffset toDate, Guid? franchiseGroupId)
        {
            // Uses the same whole-day bounds as GetReport012: the date part of sinceDate, and
            // midnight after toDate.
            var rows = Context.ExecuteQuery<Result012, Query012>(sinceDate.Date, toDate.AddDays(1).Date, franchiseGroupId).ToList();

            SvcRep.Report.Report013 report013 = new SvcRep.Report.Report013
            {
                // Config dimensions list
                Dimensions =
                {
                    Promotion = rows.Select(r => new Promotion
                    {
                        PromotionName = r.PromotionName,
                        PromotionId = r.PromotionId

                    }).Distinct(new EqualityPromotion()).ToList(),
                    BranchOffice = rows.Select(r => new BranchOffice
                    {
                        BranchOfficeId = r.BranchOfficeId,
                        BranchOfficeCode = r.BranchOfficeCode,
                        BranchOfficeName = r.BranchOfficeName,
                        FranchiseGroupId = r.FranchiseGroupId,
                        FranchiseGroupCode = r.FranchiseGroupCode,
                        FranchiseGroupName = r.FranchiseGroupName
                    }).Distinct(new EqualityBranchOffice()).ToList()
                },

                // Config measure list
                Measures =
                {
                    PromotionDate = rows.Select(r => new TwoDimension<Guid, int, DateTimeOffset>
                    {
                        Id1 = r.BranchOfficeId,
                        Id2 = r.PromotionId,
                        Value = r.PromotionDate
                    }).ToList()
                }
            };

            // The echoed values are the raw arguments, so toDate appears here without the extra
            // day added for the query.
            report013.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString(CultureInfo.InvariantCulture)));
            report013.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString(CultureInfo.InvariantCulture)));

            // Config result
            report013.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.PromotionsCountTotal.Code, rows.Count().ToString(CultureInfo.InvariantCulture)));

            return report013;
        }

        #endregion

        #region Report014

        /// <summary>
        /// Unlike the other two reports, these rows are already aggregated: each carries a
        /// promotion count per branch office, promotion and date. The total is therefore a sum of
        /// those counts, not a row count.
        /// </summary>
        public SvcRep.Report.Report014 GetReport014(DateTimeOffset sinceDate, DateTimeOffset toDate, Guid? franchiseGroupId, string timeZoneParam, int? regionId)
        {
            // Get Time Zone for data base
            TimeZoneInfo clientTimeZone = TimeZoneInfo.FromSerializedString(timeZoneParam);

            // Execute query 013
            var rows = Context.ExecuteQuery<Result013, Query013>(DateTimeOffset.UtcNow.ToOffset(clientTimeZone.GetUtcOffset(DateTime.UtcNow)).ToString("zzz", CultureInfo.InvariantCulture), sinceDate, toDate.AddDays(1), franchiseGroupId, regionId).ToList();

            // The Date dimension holds each distinct PromotionDate found in the rows, and it
            // matches Id3 of the count measure.
            SvcRep.Report.Report014 report014 = new SvcRep.Report.Report014
            {
                // Config dimensions list
                Dimensions =
                {
                    Promotion = rows.Select(r => new Promotion
                    {
                        PromotionName = r.PromotionName,
                        PromotionId = r.PromotionId,
                        PromotionOnlyLoyal = r.PromotionOnlyLoyal
                    }).Distinct(new EqualityPromotion()).ToList(),

                    BranchOffice = rows.Select(r => new BranchOffice
                    {
                        BranchOfficeId = r.BranchOfficeId,
                        BranchOfficeCode = r.BranchOfficeCode,
                        BranchOfficeName = r.BranchOfficeName,
                        FranchiseGroupId = r.FranchiseGroupId,
                        FranchiseGroupCode = r.FranchiseGroupCode,
                        FranchiseGroupName = r.FranchiseGroupName,
                        LocationId = r.LocationId,
                        LocationName = r.LocationName,
                        StateId = r.StateId,
                        StateName = r.StateName,
                         RegionId = r.RegionId,
                        RegionName = r.RegionName,

                    }).Distinct(new EqualityBranchOffice()).ToList(),

                    Date = rows.Select(r => r.PromotionDate).Distinct().ToList()
                },

                // Config measure list
                Measures =
                {
                    PromotionCountByDate = rows.Select(r => new ThreeDimension<Guid, int, DateTime, int>
                    {
                        Id1 = r.BranchOfficeId,
                        Id2 = r.PromotionId,
                        Id3 = r.PromotionDate,
                        Value = r.CountPromotions
                    }).ToList()
                }
            };

            report014.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString(CultureInfo.InvariantCulture)));
            report014.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString(CultureInfo.InvariantCulture)));

            // Config result
            report014.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.PromotionsCountTotal.Code, rows.Sum(r => r.CountPromotions).ToString(CultureInfo.InvariantCulture)));

            // On an empty result every list is empty and the total is "0".
            return report014;
        }

        #endregion
    }
}
