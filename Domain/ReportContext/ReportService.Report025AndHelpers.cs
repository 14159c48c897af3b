/*
 * Builds sales report 025 over four Sunday-to-Saturday windows in the client's local calendar, and
 * holds helpers for the report service. GetReport025 turns the client time zone into a local "now"
 * and passes it to CreateWeeks, which uses DayOfWeekIndex to cut four weeks back from today. It
 * then runs Query038 for the same local date and franchise group, and packs the weeks, the
 * per-week sales and the summed alert counters into the report. The other members are a week-id
 * date parser and comparers that treat entities with the same key as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Common;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Compose;
using System.Globalization;
using VallaLio.Solution.SmartLoyalty.Code;
using System.Data;

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext {

    partial class ReportService:DomainService{
        public Service.ReportContext.Report.Report025
            GetReport025(Guid? franchiseGroupId,string timeZoneParam) {
            // The parameter must be a string made by TimeZoneInfo.ToSerializedString; any other
            // string makes this call throw before a query runs.
            var clientTimeZone = TimeZoneInfo.FromSerializedString(timeZoneParam);
            // The offset is read for the current instant, so daylight saving is applied, and
            // localDate holds the client's wall-clock time now rather than the server's.
            var localDate = DateTimeOffset.UtcNow.ToOffset(clientTimeZone.GetUtcOffset(DateTime.UtcNow));
            var sqlWeeks = CreateWeeks(localDate);
            var weeks = new List<Service.ReportContext.Dimension.Week>
            {
                new Service.ReportContext.Dimension.Week
                {
                    // CreateWeeks always makes ids 1 to 4, so each lookup finds its week. ToDate
                    // steps back one day because SqlToDate is exclusive, so the report gets an
                    // inclusive last day. For example, if today is Wednesday the 10th, week 1 runs
                    // from Sunday the 7th to Wednesday the 10th and has 4 days.
                    Id =sqlWeeks.FirstOrDefault(w=>w.WeekId==1).WeekId,                    
                    SinceDate=sqlWeeks.FirstOrDefault(w=>w.WeekId==1).SqlSinceDate.Ticks,
                    ToDate=sqlWeeks.FirstOrDefault(w=>w.WeekId==1).SqlToDate.AddDays(-1).Ticks,
                    TotalDays = sqlWeeks.FirstOrDefault(w=>w.WeekId==1).DaysInWeek                    
                },
                new Service.ReportContext.Dimension.Week
                {
                    Id =sqlWeeks.FirstOrDefault(w=>w.WeekId==2).WeekId,                    
                    SinceDate=sqlWeeks.FirstOrDefault(w=>w.WeekId==2).SqlSinceDate.Ticks,
                    ToDate=sqlWeeks.FirstOrDefault(w=>w.WeekId==2).SqlToDate.AddDays(-1).Ticks,
                    TotalDays = sqlWeeks.FirstOrDefault(w=>w.WeekId==2).DaysInWeek                    
                },
                new Service.ReportContext.Dimension.Week
                {
                    Id =sqlWeeks.FirstOrDefault(w=>w.WeekId==3).WeekId,                    
                    SinceDate=sqlWeeks.FirstOrDefault(w=>w.WeekId==3).SqlSinceDate.Ticks,
                    ToDate=sqlWeeks.FirstOrDefault(w=>w.WeekId==3).SqlToDate.AddDays(-1).Ticks,
                    TotalDays = sqlWeeks.FirstOrDefault(w=>w.WeekId==3).DaysInWeek                    
                },
                new Service.ReportContext.Dimension.Week
                {
                    Id =sqlWeeks.FirstOrDefault(w=>w.WeekId==4).WeekId,                    
                    SinceDate=sqlWeeks.FirstOrDefault(w=>w.WeekId==4).SqlSinceDate.Ticks,
                    ToDate=sqlWeeks.FirstOrDefault(w=>w.WeekId==4).SqlToDate.AddDays(-1).Ticks,
                    TotalDays = sqlWeeks.FirstOrDefault(w=>w.WeekId==4).DaysInWeek                    
                }                                                    
            };

            // The query gets the client's local calendar date with the time dropped, so its week
            // boundaries can line up with those built by CreateWeeks.
            var sqlResult = Context.ExecuteQuery<Result038, Query038>
                (localDate.Date, franchiseGroupId).ToList();
			
			// Each result row becomes one sales value keyed by its WeekId, and a null weekly total
			// is reported as 0.
			var report025 = new Service.ReportContext.Report.Report025
            {
                Dimensions = { Week = weeks },
                Measures = { TotalSale = sqlResult.Select(c=>new OneDimension<int,int>{
                    Id1 = c.WeekId,
                    Value = (c.TotalSalesWeek == null ?  0 : c.TotalSalesWeek.Value)
                }).ToList()}
			};
            // The attribute values are stored as invariant-culture strings, so they don't depend
            // on the server's culture; TotalWeeks is always 4 here.
            report025.ResultData.Add(new KeyValuePair<string, string>(
                CodeConst.ReportAttribute.TotalWeeks.Code,
                weeks.Count().ToString(CultureInfo.InvariantCulture)));
            // This value is between 1 and 7, because week 1 runs from the latest Sunday through
            // today.
            report025.ResultData.Add(new KeyValuePair<string, string>(
                CodeConst.ReportAttribute.TotalDaysInFirstWeek.Code,
                sqlWeeks.FirstOrDefault(w=>w.WeekId==1).DaysInWeek
                    .ToString(CultureInfo.InvariantCulture)));
            // Each alert counter is summed over all result rows, with null counting as 0, so an
            // empty query result gives "0".
            report025.ResultData.Add(new KeyValuePair<string, string>(
                CodeConst.ReportAttribute.AlertMaxByDay.Code,
                sqlResult.Sum(c=>c.MaxByDay != null ?c.MaxByDay.Value : 0)
                    .ToString(CultureInfo.InvariantCulture)));
            report025.ResultData.Add(new KeyValuePair<string, string>(
                CodeConst.ReportAttribute.AlertSalesByWeek.Code,
                sqlResult.Sum(c=>c.SalesByWeek != null ?c.SalesByWeek.Value : 0)
                    .ToString(CultureInfo.InvariantCulture)));
            report025.ResultData.Add(new KeyValuePair<string, string>(
                CodeConst.ReportAttribute.AlertPointsBySale.Code,
                sqlResult.Sum(c=>c.PointsBySale != null ?c.PointsBySale.Value : 0)
                    .ToString(CultureInfo.InvariantCulture)));
            report025.ResultData.Add(new KeyValuePair<string, string>(
                CodeConst.ReportAttribute.AlertKgBySale.Code,
                sqlResult.Sum(c => c.KgBySale != null ? c.KgBySale.Value : 0)
                .ToString(CultureInfo.InvariantCulture)));
            report025.ResultData.Add(new KeyValuePair<string, string>(
                CodeConst.ReportAttribute.AlertPromotionsBySale.Code,
                sqlResult.Sum(c => c.PromotionsBySale != null ? c.PromotionsBySale.Value : 0)
                .ToString(CultureInfo.InvariantCulture)));			
			return report025;
        }
        /// <summary>
        /// Runs Query031 with no parameters and turns the result into a list, so the query has
        /// finished before the method returns.
        /// </summary>
        public ICollection<Result031>
            GetProgramBeginDate() {
            return Context.ExecuteQuery<Result031, Query031>().ToList<Result031>();
        }
        /// <summary>
        /// Maps the weekday to a Monday-based index, Monday 0 to Sunday 6. With reverse set, the
        /// order flips so that Sunday is 0 and Monday is 6; Thursday is 3 either way. Any other
        /// value leaves 0.
        /// </summary>
        private static int DayOfWeekIndex(DateTime date,bool reverse = false) {
            int dayIndex = 0;
            switch (date.DayOfWeek) {
                case System.DayOfWeek.Monday:
                    dayIndex = reverse == false ? 0 : 6;
                    break;
                case System.DayOfWeek.Tuesday:
                    dayIndex = reverse == false ? 1 : 5;
                    break;
                case System.DayOfWeek.Wednesday:
                    dayIndex = reverse == false ? 2 : 4;
                    break;
                case System.DayOfWeek.Thursday:
                    dayIndex = 3;
                    break;
                case System.DayOfWeek.Friday:
                    dayIndex = reverse == false ? 4 : 2;
                    break;
                case System.DayOfWeek.Saturday:
                    dayIndex = reverse == false ? 5 : 1;
                    break;
                case System.DayOfWeek.Sunday:
                    dayIndex = reverse == false ? 6 : 0;
                    break;
            }

            return dayIndex;
        }
        /// <summary>
        /// Returns four windows whose SqlSinceDate is inclusive and whose SqlToDate is exclusive.
        /// Week 1 covers the current partial week, from the latest Sunday through today. Weeks 2 to
        /// 4 are the three full Sunday-to-Saturday weeks just before it, each one ending where the
        /// next newer week begins.
        /// </summary>
        private static List<SqlWeek> CreateWeeks(DateTimeOffset today)
        {
            today = today.Date;
            DateTime lastDayWeek;
            List<SqlWeek> weeks = new List<SqlWeek>();
            var toDayOfWeek = DayOfWeekIndex(today.Date,false);
            // When today is Sunday, week 1 holds only today, and today becomes the start of the
            // current week.
            if (toDayOfWeek == 6)
            {
                weeks.Add(new SqlWeek
                {
                    WeekId = 1,
                    DaysInWeek = 1,
                    SqlSinceDate = today,
                    SqlToDate = today.AddDays(1)
                });
                lastDayWeek = today.Date;
            }
            else
            {
                // Going back index + 1 days reaches the previous Sunday. For example, on a
                // Wednesday (index 2) this goes back 3 days, so DaysInWeek = 3 + 1 = 4.
                lastDayWeek = today.AddDays(-DayOfWeekIndex(today.Date,false) - 1).Date;
                weeks.Add(new SqlWeek
                {
                    WeekId = 1,
                    DaysInWeek = (today - lastDayWeek).Days + 1,
                    SqlSinceDate = lastDayWeek,
                    SqlToDate = today.AddDays(1)
                });
            }
            // Each older window is the 7 days before the newer one, so DaysInWeek is always 7 for
            // weeks 2 to 4.
            weeks.Add( new SqlWeek
            {
                WeekId = 2,
                DaysInWeek = (lastDayWeek - lastDayWeek.AddDays(-7)).Days,
                SqlSinceDate = lastDayWeek.AddDays(-7),
                SqlToDate = lastDayWeek,
            });
            weeks.Add(new SqlWeek
            {
                WeekId = 3,
                DaysInWeek = (lastDayWeek.AddDays(-7) - lastDayWeek.AddDays(-14)).Days,
                SqlSinceDate = lastDayWeek.AddDays(-14),
                SqlToDate = lastDayWeek.AddDays(-7),
            });
            weeks.Add(new SqlWeek
            {
                WeekId = 4,
                DaysInWeek = (lastDayWeek.AddDays(-14) - lastDayWeek.AddDays(-21)).Days,
                SqlSinceDate = lastDayWeek.AddDays(-21),
                SqlToDate = lastDayWeek.AddDays(-14),
            });
            return weeks;
        }
        /// <summary>
        /// Reads a four-digit year from the start of the id and a week number from position 5; the
        /// character at position 4 is skipped. The week number has two digits when the id is longer
        /// than 6 characters and one digit otherwise. An id shorter than 6 characters, or with
        /// non-digits in these places, throws. The result depends on the current culture's first
        /// weekday and week rule.
        /// </summary>
        private DateTime ConstructDateFromWeekId(string weekId, bool weekStart)
        {
            var year = int.Parse(weekId.Substring(0, 4));
            var week = weekId.Length > 6 ? 
                int.Parse(weekId.Substring(5,2)):int.Parse(weekId.Substring(5,1));

            var culture = CultureInfo.CurrentCulture;
            var date = new DateTime(year, 1, 1);
            // This can be negative, which moves back into the previous year. For example, with
            // Sunday as the first day and January 1 on a Thursday, the value is 0 - 4 = -4, so
            // firstDayWeek is December 28.
            var firstDayOfFirstWeek =
                (int)culture.DateTimeFormat.FirstDayOfWeek - (int)date.DayOfWeek;
            var firstDayWeek = date.AddDays(firstDayOfFirstWeek);
            var weekNumOfFirstDayWeek = culture.Calendar.GetWeekOfYear(
                                                            date,
                                                            culture.DateTimeFormat.CalendarWeekRule,
                                                            culture.DateTimeFormat.FirstDayOfWeek);

            // The week number is lowered by one when January 1 falls in week 1 or in the previous
            // year's last week, so that week 1 starts at firstDayWeek.
            if(weekNumOfFirstDayWeek<=1 || weekNumOfFirstDayWeek>50)
            {
                week--;
            }                        
            // The week start is week * 7 days after firstDayWeek, and the week end is 6 days after
            // that. For example, week 3 lowered to 2 gives firstDayWeek + 14, and its end is
            // firstDayWeek + 20.
            return weekStart==true ? firstDayWeek.AddDays(week * 7) :
                firstDayWeek.AddDays(week * 7).AddDays(6);
        }

        /// <summary>
        /// Returns the row's FormDate, so it can be passed wherever a selector over Result008 is
        /// wanted.
        /// </summary>
        private static DateTime GetFormDate(Result008 c)
        {
            return c.FormDate;
        }

        /// <summary>
        /// Holds one report window for CreateWeeks. It is a value type, so a FirstOrDefault lookup
        /// that finds nothing returns a zeroed copy instead of null.
        /// </summary>
        private struct SqlWeek {
            public int WeekId { get; set; }
            public int DaysInWeek { get; set;}
            public DateTimeOffset SqlSinceDate { get; set; }
            public DateTimeOffset SqlToDate { get; set; }            
        }

        /// <summary>
        /// Region objects are equal when their RegionId values match; the other fields are ignored.
        /// The hash code uses the same key so that hashed LINQ operations stay consistent with
        /// Equals.
        /// </summary>
        class EqualityRegion : IEqualityComparer<Region>
        {
            public bool Equals(Region x, Region y)
            {
                return x.RegionId == y.RegionId;
            }

            public int GetHashCode(Region obj)
            {
                return obj.RegionId.GetHashCode();
            }
        }

        class EqualityBranchOffice : IEqualityComparer<BranchOffice>
        {
            public bool Equals(BranchOffice x, BranchOffice y)
            {
                return x.BranchOfficeId == y.BranchOfficeId;
            }

            public int GetHashCode(BranchOffice obj)
            {
                return obj.BranchOfficeId.GetHashCode();
            }
        }

        class EqualityExchangeOption : IEqualityComparer<ExchangeOption>
        {
            public bool Equals(ExchangeOption x, ExchangeOption y)
            {
                return x.ExchangeOptionId == y.ExchangeOptionId;
            }

            public int GetHashCode(ExchangeOption obj)
            {
                return obj.ExchangeOptionId.GetHashCode();
            }
        }

        class EqualityFranchiseGroup : IEqualityComparer<FranchiseGroup>
        {
            public bool Equals(FranchiseGroup x, FranchiseGroup y)
            {
                return x.FranchiseGroupId == y.FranchiseGroupId;
            }

            public int GetHashCode(FranchiseGroup obj)
            {
                return obj.FranchiseGroupId.GetHashCode();
            }
        }

        class EqualityPromotion : IEqualityComparer<Promotion>
        {
            public bool Equals(Promotion x, Promotion y)
            {
                return x.PromotionId == y.PromotionId;
            }

            public int GetHashCode(Promotion obj)
            {
                return obj.PromotionId.GetHashCode();
            }
        }

        /// <summary>
        /// Days are equal when they fall on the same calendar date; the time of day is ignored in
        /// both Equals and the hash code.
        /// </summary>
        class EqualityDay : IEqualityComparer<Day>
        {
            public bool Equals(Day x, Day y)
            {
                return x.Date.Date == y.Date.Date;
            }

            public int GetHashCode(Day obj)
            {
                return obj.Date.Date.GetHashCode();
            }
        }
        /// <summary>
        /// A customer's key is the code and the serie joined with a colon. Equals and GetHashCode
        /// build the same string, so they always agree.
        /// </summary>
        class EqualityReportCustomer: IEqualityComparer<ReportCustomer>
        {
            public bool Equals(
                ReportCustomer x, 
                ReportCustomer y)
            {
                return x.CustomerUidCode+":"+x.CustomerUidSerie ==
                    y.CustomerUidCode + ":" + y.CustomerUidSerie;
            }
            public int GetHashCode(ReportCustomer obj)
            {
                return (obj.CustomerUidCode + ":" + obj.CustomerUidSerie).GetHashCode();
            }
        }
    }
}
