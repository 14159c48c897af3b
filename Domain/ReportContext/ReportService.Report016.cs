/*
 * Builds a report of customer alerts for a franchise group over four weeks. It first fixes today's
 * date in the caller's time zone, then gets the four weeks from CreateWeeks and fetches the alert
 * rows from Query017 for that date. Those rows are reshaped into a distinct customer dimension, a
 * week dimension and five measures. Each measure is keyed by customer identifier and week id. The
 * weeks list is built first because the week dimension and the first-week day count both read from
 * it.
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

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
	/// <summary>
	/// Class ReportService.
	/// </summary>
	internal partial class ReportService : DomainService
	{
		#region Report016

		#region Report
		/// <summary>
		/// Gets the report016.
		/// </summary>
		/// <param name="franchiseGroupId">The franchise group id.</param>
		/// <param name="timeZoneParam">The serialized time zone.</param>
		/// <returns>Report query result</returns>
		public Service.ReportContext.Report.Report016 GetReport016(Guid? franchiseGroupId, string timeZoneParam)
        {
            // The time zone arrives as a string made by TimeZoneInfo.ToSerializedString. A
            // malformed value makes FromSerializedString throw before any query runs.
            var timeZone = TimeZoneInfo.FromSerializedString(timeZoneParam);

            // Shifts the current UTC instant to the zone's present offset and keeps only the
            // calendar date. For example, 23:30 UTC in a zone at +02:00 gives the next day's date.
            // This matters because the date controls both the week boundaries and the query.
            var date = DateTimeOffset.UtcNow.ToOffset(timeZone.GetUtcOffset(DateTime.UtcNow)).Date;

            // Week 1's DaysInWeek is reported separately below. This suggests the first week may
            // hold fewer than seven days.
            var weeks = this.CreateWeeks(date);

            var dimensionsWeeks = new List<Service.ReportContext.Dimension.Week>();
            // Weeks 1 to 4 are each looked up by WeekId, so the dimension order is fixed no matter
            // how CreateWeeks orders its output. ToDate is one day before SqlToDate. For example,
            // if SqlToDate is the 15th, ToDate holds the ticks of the 14th. Both dates are stored
            // as ticks.
            dimensionsWeeks.Add(new Service.ReportContext.Dimension.Week { Id = weeks.FirstOrDefault(w => w.WeekId == 1).WeekId, SinceDate = weeks.FirstOrDefault(w => w.WeekId == 1).SqlSinceDate.Ticks, ToDate = weeks.FirstOrDefault(w => w.WeekId == 1).SqlToDate.AddDays(-1).Ticks, TotalDays = weeks.FirstOrDefault(w => w.WeekId == 1).DaysInWeek });
            dimensionsWeeks.Add(new Service.ReportContext.Dimension.Week { Id = weeks.FirstOrDefault(w => w.WeekId == 2).WeekId, SinceDate = weeks.FirstOrDefault(w => w.WeekId == 2).SqlSinceDate.Ticks, ToDate = weeks.FirstOrDefault(w => w.WeekId == 2).SqlToDate.AddDays(-1).Ticks, TotalDays = weeks.FirstOrDefault(w => w.WeekId == 2).DaysInWeek });
            dimensionsWeeks.Add(new Service.ReportContext.Dimension.Week { Id = weeks.FirstOrDefault(w => w.WeekId == 3).WeekId, SinceDate = weeks.FirstOrDefault(w => w.WeekId == 3).SqlSinceDate.Ticks, ToDate = weeks.FirstOrDefault(w => w.WeekId == 3).SqlToDate.AddDays(-1).Ticks, TotalDays = weeks.FirstOrDefault(w => w.WeekId == 3).DaysInWeek });
            dimensionsWeeks.Add(new Service.ReportContext.Dimension.Week { Id = weeks.FirstOrDefault(w => w.WeekId == 4).WeekId, SinceDate = weeks.FirstOrDefault(w => w.WeekId == 4).SqlSinceDate.Ticks, ToDate = weeks.FirstOrDefault(w => w.WeekId == 4).SqlToDate.AddDays(-1).Ticks, TotalDays = weeks.FirstOrDefault(w => w.WeekId == 4).DaysInWeek });


            // The list is materialized once because every dimension and measure below enumerates
            // it again. That avoids running the query several times.
            var alertRows = this.Context.ExecuteQuery<Result017, Query017>(franchiseGroupId, date.Date).ToList();

            // Create a report object
            var report = new Service.ReportContext.Report.Report016()
            {
                Dimensions =
                    {
                        Customer =
                            alertRows.Select(
                                c =>
                                    new Service.ReportContext.Dimension.ReportCustomer
											{
                                        CustomerId = c.CustomerId,
                                        FirstName = c.FirstName,
                                        LastName = c.LastName,
                                        CustomerUidCode = c.UidCode,
                                        CustomerUidSerie = c.UidSerie
                                    })
                                            .Distinct(new EqualityReportCustomer()).ToList(),
                        Week = dimensionsWeeks,
                    },
                Measures =
                    {
                        CustomerTotalSalesByWeek =
                            alertRows.Where(c => c.AlertType.Equals(CodeConst.AlertType.SalesByWeek.Code)).Select(
                                s =>
                                    new TwoDimension<string, int, int>
                                    {
                                        Id1 = s.UidCode + ":" + s.UidSerie,
                                        Id2 = s.WeekId,
                                        Value = s.ValueAlert
                                    }).ToList(),
                        CustomerMaxDailyFrequency =
                            alertRows.Where(d => d.AlertType.Equals(CodeConst.AlertType.MaxByDay.Code)).Select(
                                s =>
                                    new TwoDimension<string, int, int>
                                    {
                                        Id1 = s.UidCode + ":" + s.UidSerie,
                                        Id2 = s.WeekId,
                                        Value = s.ValueAlert
                                    }).ToList(),
                        CustomerMaxKgsBySale =
                            alertRows.Where(u => u.AlertType.Equals(CodeConst.AlertType.KgBySale.Code)).Select(
                                s =>
                                    new TwoDimension<string, int, int>
                                    {
                                        Id1 = s.UidCode + ":" + s.UidSerie,
                                        Id2 = s.WeekId,
                                        Value = s.ValueAlert
                                    }).ToList(),
                        CustomerMaxPointsBySale =
                            alertRows.Where(p => p.AlertType.Equals(CodeConst.AlertType.PointsBySale.Code)).Select(
                                s =>
                                    new TwoDimension<string, int, int>
                                    {
                                        Id1 = s.UidCode + ":" + s.UidSerie,
                                        Id2 = s.WeekId,
                                        Value = s.ValueAlert
                                    }).ToList(),
                        CustomerMaxPromotionsBySale =
                            alertRows.Where(pr => pr.AlertType.Equals(CodeConst.AlertType.PromotionsBySale.Code)).Select
                                (
                                    s =>
                                        new TwoDimension<string, int, int>
                                        {
                                            Id1 = s.UidCode + ":" + s.UidSerie,
                                            Id2 = s.WeekId,
                                            Value = s.ValueAlert
                                        }).ToList()
                    },
            };

            // TotalWeeks is always 4 here, because exactly four weeks are added above. It is
            // formatted with the invariant culture so the number reads the same on every server
            // locale.
            report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.TotalWeeks.Code, dimensionsWeeks.Count().ToString(CultureInfo.InvariantCulture)));
            // The first week's day count is looked up again by WeekId 1 in the weeks returned by
            // CreateWeeks.
            report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.TotalDaysInFirstWeek.Code, weeks.FirstOrDefault(w=>w.WeekId == 1).DaysInWeek.ToString(CultureInfo.InvariantCulture)));

            return report;
        }
		#endregion

		#endregion Report016
	}
}
