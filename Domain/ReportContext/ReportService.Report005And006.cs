/*
 * Builds two loyalty reports from query results and a points log. GetReport005 aligns a date range
 * to week starts, runs Query006 and sums points per seven-day bucket, plus the points logged
 * before the range. GetReport006 runs Query007 and averages customers per week of branch activity,
 * both per franchise group and overall. Both return their series in Dimensions and Measures, and
 * their totals and dates as invariant-culture strings in ResultData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Exception;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;
using Report004 = VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report.Report004;
using Report005 = VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report.Report005;
using Report006 = VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report.Report006;

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    internal partial class ReportService : DomainService
    {
        /// <summary>
        /// Log of customer point movements, read only to total the points logged before a report's
        /// start date.
        /// </summary>
        private IDataView<CustomerPointsLog, int> ViewCustomerPointsLog { get; }

        #region Internal Methods

        public Report005 GetReport005(DateTimeOffset? sinceDate = null, DateTimeOffset? toDate = null)
        {
            toDate = toDate ?? DateTimeOffset.UtcNow;
            // The start is never earlier than 69 days before toDate, whether it was passed in or
            // left null.
            var weekLimit = toDate.Value.AddDays(-69);
            sinceDate = sinceDate ?? weekLimit;
            sinceDate = sinceDate < weekLimit ? weekLimit : sinceDate;
            // Both ends are moved back by DayOfWeekIndex days and truncated to midnight, so the
            // loop below steps through whole weeks starting at sinceDate.
            sinceDate = sinceDate.Value.AddDays(-DayOfWeekIndex(sinceDate.Value.Date, false)).Date;
            toDate = toDate.Value.AddDays(-DayOfWeekIndex(toDate.Value.Date, false)).Date;

            var items = Context.ExecuteQuery<Result006, Query006>(sinceDate, toDate).ToList();
            // Sum over the view yields a nullable total, so an empty log counts as zero.
            var pointsPreviousDate = ViewCustomerPointsLog.Query(r => r.LogDate < sinceDate).Sum(r => r.Points) ?? 0;
            var pointsToDate = pointsPreviousDate + items.Sum(r => r.Points);
            // Integer division drops any partial week. For example, if the two dates are 63 days
            // apart, (63 + 1) / 7 gives 9 buckets, and the last one starts 56 days after
            // sinceDate.
            var quantityWeeks = ((toDate.Value.Date - sinceDate.Value.Date).Days + 1)/7;

            var result = new Report005();
            var dimensions = new System.Collections.ObjectModel.Collection<Service.ReportContext.Dimension.Week>();
            var measures = new System.Collections.ObjectModel.Collection<OneDimension<int, int>>();
            var iniDate = sinceDate.Value.Date;

            for (var i = 0; i < quantityWeeks; i++)
            {
                dimensions.Add(new Service.ReportContext.Dimension.Week
                    {
                        Id = i + 1,
                        SinceDate = iniDate.Ticks,
                        ToDate = iniDate.AddDays(6).Ticks
                    });

                // Sum runs the filter at once, while iniDate still holds this week's start. That
                // is why capturing the changing variable in the closure is harmless here.
                measures.Add(new OneDimension<int, int>
                    {
                        Id1 = i + 1,
                        // ReSharper disable once AccessToModifiedClosure
                        Value = items.Where(c => c.LogDate >= iniDate && c.LogDate <= iniDate.AddDays(6)).Select(c => c.Points).Sum()
                    });

                iniDate = iniDate.AddDays(7);
            }
            result.Dimensions.Week = dimensions;
            result.Measures.PointsDue = measures;
            // PointsDueToDate carries the total before the range, and PointsDue carries that total
            // plus every point Query006 returned.
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.PointsDueToDate.Code, pointsPreviousDate.ToString(CultureInfo.InvariantCulture)));
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.PointsDue.Code, pointsToDate.ToString(CultureInfo.InvariantCulture)));
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.Value.Ticks.ToString(CultureInfo.InvariantCulture)));
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.Value.Ticks.ToString(CultureInfo.InvariantCulture)));
            return result;
        }


        public Report006 GetReport006(DateTimeOffset? sinceDate = null, DateTimeOffset? toDate = null)
        {
            // toDate becomes midnight of the following day, so the whole last day is covered.
            sinceDate = sinceDate?.Date;
            toDate = toDate?.AddDays(1).Date;

            var franchiseAverageCustomer = Context.ExecuteQuery<Result007, Query007>(sinceDate, toDate).ToList();

            var customerService = new CustomerService(Context);
            var customerCountTotal = customerService.CountCustomer();
            // Query007 can return several rows per franchise group, so EqualityFranchiseGroup
            // removes the duplicates before the groups are used as the dimension.
            var franchiseList = franchiseAverageCustomer.Select(r => new Service.ReportContext.Dimension.FranchiseGroup
                {
                    FranchiseGroupName = r.FranchiseGroupName,
                    FranchiseGroupId = r.FranchiseGroupId,
                    FranchiseGroupCode = r.FranchiseGroupCode
                }).Distinct(new EqualityFranchiseGroup()).ToList();
            var dateNow = DateTimeOffset.UtcNow.Date;

            var result = new Report006();
            result.Dimensions.FranchiseGroup = franchiseList.ToList();
            // Each group's average is its customers divided by its summed days of activity,
            // counted through today rather than toDate, and expressed in weeks. For example, 14
            // customers from one branch activated 13 days ago give 14 / (14 / 7) = 7 per week.
            result.Measures.AverageCustomer = franchiseAverageCustomer.GroupBy(p => p.FranchiseGroupId).Select(g => new OneDimension<Guid, decimal>
                {
                    Id1 = g.Key,
                    // ReSharper disable once ConvertClosureToMethodGroup
                    Value = decimal.Divide((decimal) g.Sum(p => p.QuantityCustomer), decimal.Divide((decimal) g.Sum(p => (dateNow - p.BranchOfficeActivatedDate.Date).Days + 1), 7))
                }).ToList();

            var quantityCustomer = franchiseAverageCustomer.Sum(r => r.QuantityCustomer);
            // The overall figure uses the same formula across all rows. A total of zero customers
            // short-circuits it to 0.
            var average = quantityCustomer == 0 ? 0 : decimal.Divide(quantityCustomer, decimal.Divide((decimal) franchiseAverageCustomer.Sum(r => (dateNow - r.BranchOfficeActivatedDate.Date).Days + 1), 7));

            if (sinceDate.HasValue)
            {
                result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.Value.Ticks.ToString(CultureInfo.InvariantCulture)));
            }
            else
            {
                // Without a start date, the earliest branch activation date is reported, or the
                // current time when the query returned no rows.
                var minimumDate = franchiseAverageCustomer.Count > 0 ? franchiseAverageCustomer.Min(fr => fr.BranchOfficeActivatedDate) : DateTimeOffset.UtcNow;
                result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, minimumDate.Ticks.ToString(CultureInfo.InvariantCulture)));
            }
            result.ResultData.Add(toDate.HasValue
                          ? new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.Value.Ticks.ToString(CultureInfo.InvariantCulture))
                          : new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, DateTimeOffset.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture)));
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotalPerPeriod.Code, quantityCustomer.ToString(CultureInfo.InvariantCulture)));
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerAverageTotal.Code, average.ToString(CultureInfo.InvariantCulture)));
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotal.Code, customerCountTotal.ToString(CultureInfo.InvariantCulture)));
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.FranchiseGroupTotal.Code, franchiseList.Count.ToString(CultureInfo.InvariantCulture)));

            return result;
        }
        #endregion
    }
}
