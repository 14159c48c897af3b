/*
 * Builds two customer reports from query results: a weekly count of customers over at most about
 * ten weeks, and a per-franchise-group average of customer quantities. Each method normalises its
 * date bounds, runs its query through Context, then fills the report's dimensions and measures. It
 * finishes by adding summary values to ResultData as invariant-culture strings, with dates written
 * as tick counts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
	internal partial class ReportService : DomainService
	{
		/// <summary>
		/// When no start is given, or the given start is earlier than 69 days before the end, the
		/// window starts 69 days before the end.
		/// </summary>
		public Report007 GetReport007(DateTimeOffset? sinceDate = null, DateTimeOffset? toDate = null)
		{
			toDate = toDate ?? DateTimeOffset.UtcNow;
			DateTimeOffset weekLimit = toDate.Value.AddDays(-69);
			sinceDate = sinceDate ?? weekLimit;
			sinceDate = sinceDate < weekLimit ? weekLimit : sinceDate;
			// Both bounds move back by the DayOfWeekIndex of their date and lose their time part,
			// so the weekly buckets built below start on those snapped dates.
			sinceDate = sinceDate.Value.AddDays(-DayOfWeekIndex(sinceDate.Value.Date)).Date;
			toDate = toDate.Value.AddDays(-DayOfWeekIndex(toDate.Value.Date)).Date;
			var resultCollection = Context.ExecuteQuery<Result008, Query008>(sinceDate, toDate).ToList();
			int numberCustomerPreviousPeriod = ViewCustomer.Count(r => r.FormDate < sinceDate);
			var customerService = new CustomerService(Context);
			int numberCustomer = customerService.CountCustomer();
			// Integer division keeps whole weeks only; for example, bounds 63 days apart give (63
			// + 1) / 7 = 9 weeks.
			int weekQuantity = ((toDate.Value.Date - sinceDate.Value.Date).Days + 1) / 7;
			var report = new Report007();
			var weeks = new Collection<Week>();
			var counts = new Collection<OneDimension<int, decimal>>();
			DateTime iniDate = sinceDate.Value.Date;

			for (int i = 0; i < weekQuantity; i++)
			{
				weeks.Add(new Week()
				{
					Id = i+1,
					SinceDate = iniDate.Ticks,
					ToDate = iniDate.AddDays(6).Ticks
				});

			    counts.Add(new OneDimension<int, decimal>()
			    {
                    Id1 = i + 1,
			        Value = resultCollection.Where(c => iniDate <= c.FormDate && c.FormDate < iniDate.AddDays(7)).Select(c => c.FormDate).Count()
			    });

				iniDate = iniDate.AddDays(7);
			}

			report.Dimensions.Week = weeks;
            report.Measures.CountCustomer = counts;

			int quantityTotal = resultCollection.Count;

			// Integer division truncates: 25 results over 9 weeks give 2, and zero weeks give 0
			// rather than a divide-by-zero error.
			var averageWeek = weekQuantity == 0 ? 0 : quantityTotal / weekQuantity;

			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotal.Code, numberCustomer.ToString(CultureInfo.InvariantCulture)));
			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotalPerPeriod.Code, quantityTotal.ToString(CultureInfo.InvariantCulture)));
			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotalPreviousPeriod.Code, numberCustomerPreviousPeriod.ToString(CultureInfo.InvariantCulture)));
			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerAveragePerWeek.Code, averageWeek.ToString(CultureInfo.InvariantCulture)));
			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.Value.Ticks.ToString(CultureInfo.InvariantCulture)));
			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.Value.Ticks.ToString(CultureInfo.InvariantCulture)));
		    return report;
		}

        public Report008 GetReport008(DateTimeOffset? sinceDate = null, DateTimeOffset? toDate = null)
        {
            // Bounds are cut to whole days, and the end moves to the midnight after the given day;
            // a null bound stays null and goes to the query as is.
            sinceDate = sinceDate?.Date;
            toDate = toDate?.AddDays(1).Date;
            var resultCollection = Context.ExecuteQuery<Result007, Query007>(sinceDate, toDate).ToList();
            var customerService = new CustomerService(Context);
            int numberCustomer = customerService.CountCustomer();
		    // Rows are collapsed to one FranchiseGroup each, with duplicates judged by
		    // EqualityFranchiseGroup rather than by reference.
		    var franchiseGroups = resultCollection.Select(r => new FranchiseGroup
		    {
		        FranchiseGroupName = r.FranchiseGroupName,
		        FranchiseGroupId = r.FranchiseGroupId,
		        FranchiseGroupCode = r.FranchiseGroupCode
		    }).Distinct(new EqualityFranchiseGroup()).ToList();

            var report = new Report008();
		    report.Dimensions.FranchiseGroup = franchiseGroups;
		    // Each group's value is its summed QuantityCustomer divided by its row count; for
		    // example, rows of 4 and 6 give 5. A group always has at least one row, so the
		    // division cannot hit zero.
		    report.Measures.AverageCustomer = resultCollection.GroupBy(p => p.FranchiseGroupId).Select(g => new OneDimension <Guid,decimal>() {
                Id1 = g.Key,
                Value = decimal.Divide(g.Sum(s => s.QuantityCustomer), g.Count())
            }).ToList();

		    int franchiseGroupTotal = resultCollection.Sum(r => r.QuantityCustomer);
		    // A nonzero total implies at least one row, so the guard also covers an empty result;
		    // for example, a total of 10 over 4 rows gives 2.5.
		    decimal averageTotal = franchiseGroupTotal == 0 ? 0 : decimal.Divide(franchiseGroupTotal, resultCollection.Count);

		    if (sinceDate.HasValue)
		        report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.Value.Ticks.ToString(CultureInfo.InvariantCulture)));
		    else
		    {
		        // With no start bound, the earliest BranchOfficeActivatedDate among the rows is
		        // reported, or the current time when there are no rows.
		        DateTimeOffset minDate = resultCollection.Count > 0 ? resultCollection.Min(fr => fr.BranchOfficeActivatedDate) : DateTimeOffset.UtcNow;
		        report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, minDate.Ticks.ToString(CultureInfo.InvariantCulture)));
            }

            // A given end is reported after the one-day shift above, so it is the midnight after
            // the requested day.
            report.ResultData.Add(toDate.HasValue
		        ? new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.Value.Ticks.ToString(CultureInfo.InvariantCulture))
		        : new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, DateTimeOffset.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture)));

            report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotalPerPeriod.Code, franchiseGroupTotal.ToString(CultureInfo.InvariantCulture)));
		    report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerAverageTotal.Code, averageTotal.ToString(CultureInfo.InvariantCulture)));
		    report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotal.Code, numberCustomer.ToString(CultureInfo.InvariantCulture)));
		    // This is the number of distinct groups, not the number of rows.
		    report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.FranchiseGroupTotal.Code, franchiseGroups.Count.ToString(CultureInfo.InvariantCulture)));
            return report;
        }
    }
}
