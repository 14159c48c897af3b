/*
 * Builds loyalty-program report objects from SQL queries run through the shared data context. Each
 * GetReport method materializes its query rows and fills the report's Dimensions (branch offices,
 * exchange options or dates) and Measures (flat lists of id/value rows that consumers join back to
 * those dimensions by id). The same method then writes the filters used into InputData and summed
 * totals into ResultData. Most methods read branch offices through a FranchiseService built on the
 * same context, while GetReport004 derives them from its own query rows. Date ranges are widened
 * by one day on the upper bound before querying.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using VallaLio.Seed.NLayer.Data;
    using VallaLio.Seed.NLayer.Domain;
    using VallaLio.Solution.SmartLoyalty.Code;
    using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
    using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
    using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
    using VallaLio.Solution.SmartLoyalty.Domain.Query;
    using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
    using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure; using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;
    using BranchOffice = VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension.BranchOffice;

    /// <summary>
    /// Holds no state of its own; every query and every FranchiseService it creates goes through
    /// the Context supplied by the DomainService base.
    /// </summary>
    internal class ReportService : DomainService
    {
        /// <summary>
        /// The context is handed to the base class and reused by every method here, including the
        /// FranchiseService instances created inside the report methods.
        /// </summary>
        public ReportService(IDataContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Asks the context for a fresh view on each access. Only GetReport005 reads it, to total
        /// logged points before its 90-day window.
        /// </summary>
        private IDataView<CustomerPointsLog, int> ViewCustomerPointsLog
        {
            get { return this.Context.GetView<CustomerPointsLog, int>(); }
        }

        /// <summary>
        /// Returns the query result as the caller's enumerable, without building a report object or
        /// converting it to a list here.
        /// </summary>
        public IEnumerable<ReportCountCustomerByBranchOffice> QueryReportCountCustomerByBranchOffice(Guid franchiseGroupId, DateTime? sinceDate, DateTime? toDate)
        {
            // A non-null toDate is moved one day later before being passed as the upper bound, so
            // midnight of day D becomes midnight of day D+1 and times later on day D lie below it;
            // a null toDate stays null and is passed through.
            DateTime? dateTo = toDate == null ? null : ((DateTime)toDate).AddDays(1);
            // Arguments are positional and must follow the order the Sql text expects: group id,
            // then start, then shifted end.
            return this.Context.ExecuteQuery<ReportCountCustomerByBranchOffice>(ReportCountCustomerByBranchOffice.Sql, franchiseGroupId, sinceDate, dateTo);
        }

        public IEnumerable<ReportCountCustomerByFranchise> QueryReportCountCustomerByFranchise(DateTime? sinceDate, DateTime? toDate)
        {
            // Uses the same one-day widening as the branch-office variant; a null toDate is passed
            // on as null.
            DateTime? dateTo = toDate == null ? null : ((DateTime)toDate).AddDays(1);
            return this.Context.ExecuteQuery<ReportCountCustomerByFranchise>(ReportCountCustomerByFranchise.Sql, sinceDate, dateTo);
        }

        /// <summary>
        /// Summarises every branch office, with no franchise-group filter: customer count, points
        /// earned on sales and points spent on exchanges for the period.
        /// </summary>
        public Report001 GetReport001(DateTimeOffset sinceDate, DateTimeOffset toDate)
        {
            // ToList runs the query once, so the Sum calls further down total the same rows that
            // became measures. The third argument is null here, where GetReport003 passes a
            // franchise group id.
            var points = (from r in this.Context.ExecuteQuery<Query004>(Query004.Sql, sinceDate, toDate.AddDays(1), null)
                          select r).ToList();

            var exchanges = (from r in this.Context.ExecuteQuery<Query005>(Query005.Sql, sinceDate, toDate.AddDays(1), null)
                             select r).ToList();

            // The customer query takes only the shifted end date, so the count covers everything
            // up to toDate and ignores sinceDate.
            var customers = (from r in this.Context.ExecuteQuery<Query003>(Query003.Sql, toDate.AddDays(1))
                             select r).ToList();

            var franchiseService = new FranchiseService(this.Context);
            // The dimension lists all branch offices, so an office with no query rows still
            // appears but has no entry in the measure lists.
            var branchOffices = franchiseService.GetAllBranchOffice();

            var report001 = new Report001();
            // Each mapping reads r.FranchiseGroup, so every branch office returned must have its
            // franchise group available.
            report001.Dimensions.BranchOffice = (from r in branchOffices
                                                 select new BranchOffice
                                                            {
                                                                BranchOfficeId = r.Id,
                                                                BranchOfficeName = r.Name,
                                                                FranchiseGroupName = r.FranchiseGroup.Name,
                                                                FranchiseGroupId = r.FranchiseGroup.Id,
                                                                BranchOfficeCode = r.Code,
                                                                FranchiseGroupCode = r.FranchiseGroup.Code,
                                                            }).ToList();

            // A measure row pairs a BranchOfficeId (Id1) with a value, and consumers look it up
            // against the BranchOffice dimension by that id.
            report001.Measures.CountCustomers = (from r in customers
                                                 select new OneDimension<Guid, int>
                                                        {
                                                            Id1 = r.BranchOfficeId,
                                                            Value = r.CountCustomers
                                                        }).ToList();

            report001.Measures.PointsPerSale = (from r in points
                                                select new OneDimension<Guid, int>
                                                       {
                                                           Id1 = r.BranchOfficeId,
                                                           Value = r.TotalPoints,
                                                       }).ToList();

            report001.Measures.PointsPerExchange = (from r in exchanges
                                                    select new OneDimension<Guid, int>
                                                           {
                                                               Id1 = r.BranchOfficeId,
                                                               Value = r.TotalPoints,
                                                           }).ToList();

            //// Add filters.
            report001.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString(CultureInfo.InvariantCulture)));
            // The stored ToDate is the caller's value, not the one-day-later bound sent to the
            // queries. DateTimeOffset with the invariant culture keeps the text independent of
            // server locale.
            report001.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString(CultureInfo.InvariantCulture)));

            //// Add result.
            report001.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotal.Code, customers.Sum(r => r.CountCustomers).ToString(CultureInfo.InvariantCulture)));
            // The totals are recomputed from the materialized lists, so they equal the sum of the
            // matching measure values. An empty list gives "0", and an int total beyond Int32
            // range makes the LINQ Sum throw OverflowException.
            report001.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SalesPointsTotal.Code, points.Sum(r => r.TotalPoints).ToString(CultureInfo.InvariantCulture)));
            report001.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ExchangePointsTotal.Code, exchanges.Sum(r => r.TotalPoints).ToString(CultureInfo.InvariantCulture)));

            return report001;
        }

        /// <summary>
        /// Counts exchanges per branch office and exchange option over the period, optionally
        /// limited to one franchise group.
        /// </summary>
        public Report002 GetReport002(DateTimeOffset sinceDate, DateTimeOffset toDate, Guid? franchiseGroupId)
        {
            // The nullable group id goes straight to the SQL, and the same id also drives the
            // branch-office filter below, so the dimension and the measures are restricted alike.
            var resultQuery = (from r in this.Context.ExecuteQuery<Query002>(Query002.Sql, sinceDate, toDate.AddDays(1), franchiseGroupId)
                               select r).ToList();

            var franchiseService = new FranchiseService(this.Context);

            // Filters stay null when no group is given, and that null is passed to
            // QueryBranchOffice as is.
            ICollection<FilterInfo> filters = null;
            if (franchiseGroupId.HasValue)
            {
                // The filter value is the Guid's default string form, matched under the spec name
                // "FranchiseGroup".
                filters = new List<FilterInfo>
                                   {
                                       new FilterInfo { Spec = "FranchiseGroup", Value = franchiseGroupId.ToString() }
                                   };
            }

            // Page 1 with a page size of int.MaxValue fetches every matching office in a single
            // page, ordered by Code ascending.
            var branchOffices = franchiseService.QueryBranchOffice(1, int.MaxValue, new List<SortInfo> { new SortInfo { Direction = OrderDirection.Ascending, Field = "Code" } }, filters);

            var report002 = new Report002();
            report002.Dimensions.BranchOffice = (from r in branchOffices
                                                 select new BranchOffice
                                                            {
                                                                BranchOfficeId = r.Id,
                                                                BranchOfficeName = r.Name,
                                                                FranchiseGroupName = r.FranchiseGroup.Name,
                                                                FranchiseGroupId = r.FranchiseGroup.Id,
                                                                BranchOfficeCode = r.Code,
                                                                FranchiseGroupCode = r.FranchiseGroup.Code,
                                                            }).ToList();

            // Distinct with EqualityExchange keeps the first row met for each ExchangeOptionId, so
            // that row supplies the option's name. Options with no rows in the period do not
            // appear.
            report002.Dimensions.Exchange = (from r in resultQuery.Distinct(new EqualityExchange())
                                             select new ExchangeOption
                                                        {
                                                            ExchangeOptionId = r.ExchangeOptionId,
                                                            ExchangeOptionName = r.ExchangeOptionName,
                                                        }).ToList();

            // Two-dimensional rows: Id1 is the branch office Guid, Id2 the int exchange option id,
            // and Value that pair's exchange count.
            report002.Measures.CountExchanges = (from r in resultQuery
                                                 select new TwoDimension<Guid, int, int>
                                                            {
                                                                Id1 = r.BranchOfficeId,
                                                                Id2 = r.ExchangeOptionId,
                                                                Value = r.CountExchanges,
                                                            }).ToList();

            //// Add filters.
            report002.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString(CultureInfo.InvariantCulture)));
            // As in GetReport001, the recorded ToDate is the caller's value, not the widened
            // bound. The franchise group id is not written to InputData.
            report002.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString(CultureInfo.InvariantCulture)));

            //// Add result.
            report002.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ExchangesCountTotal.Code, resultQuery.Sum(r => r.CountExchanges).ToString(CultureInfo.InvariantCulture)));
            return report002;
        }

        /// <summary>
        /// Gives the sales-points and exchange-points view of GetReport001 without the customer
        /// count, but accepts an optional franchise-group filter.
        /// </summary>
        public Report003 GetReport003(DateTimeOffset sinceDate, DateTimeOffset toDate, Guid? franchiseGroupId)
        {
            // Both queries share the same widened range and group id, so sales and exchange totals
            // describe the same slice.
            var sales = (from r in this.Context.ExecuteQuery<Query004>(Query004.Sql, sinceDate, toDate.AddDays(1), franchiseGroupId)
                         select r).ToList();

            var exchanges = (from r in this.Context.ExecuteQuery<Query005>(Query005.Sql, sinceDate, toDate.AddDays(1), franchiseGroupId)
                             select r).ToList();

            var franchiseService = new FranchiseService(this.Context);

            ICollection<FilterInfo> filters = null;
            if (franchiseGroupId.HasValue)
            {
                filters = new List<FilterInfo>
                                   {
                                       new FilterInfo { Spec = "FranchiseGroup", Value = franchiseGroupId.ToString() }
                                   };
            }

            // The branch offices are fetched with the same single-page, Code-sorted call as in
            // GetReport002, restricted by the group filter when one was given.
            var branchOffices = franchiseService.QueryBranchOffice(1, int.MaxValue, new List<SortInfo> { new SortInfo { Direction = OrderDirection.Ascending, Field = "Code" } }, filters);

            var report003 = new Report003();
            report003.Dimensions.BranchOffice = (from r in branchOffices
                                                 select new BranchOffice
                                                 {
                                                     BranchOfficeId = r.Id,
                                                     BranchOfficeName = r.Name,
                                                     FranchiseGroupName = r.FranchiseGroup.Name,
                                                     FranchiseGroupId = r.FranchiseGroup.Id,
                                                     BranchOfficeCode = r.Code,
                                                     FranchiseGroupCode = r.FranchiseGroup.Code,
                                                 }).ToList();

            report003.Measures.PointsPerSale = (from r in sales
                                                select new OneDimension<Guid, int>
                                                       {
                                                           Id1 = r.BranchOfficeId,
                                                           Value = r.TotalPoints,
                                                       }).ToList();

            report003.Measures.PointsPerExchange = (from r in exchanges
                                                    select new OneDimension<Guid, int>
                                                           {
                                                               Id1 = r.BranchOfficeId,
                                                               Value = r.TotalPoints,
                                                           }).ToList();

            //// Add filters.
            report003.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString(CultureInfo.InvariantCulture)));
            report003.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString(CultureInfo.InvariantCulture)));

            //// Add result.
            report003.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SalesPointsTotal.Code, sales.Sum(r => r.TotalPoints).ToString(CultureInfo.InvariantCulture)));
            report003.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ExchangePointsTotal.Code, exchanges.Sum(r => r.TotalPoints).ToString(CultureInfo.InvariantCulture)));

            return report003;
        }

        /// <summary>
        /// Groups pending sales into three age levels per branch office, relative to the current
        /// local time.
        /// </summary>
        public Report004 GetReport004(Guid? franchiseGroupId)
        {
            // The group id is passed straight to the query, and no date range is applied here.
            var pendingSales = (from r in this.Context.ExecuteQuery<Query001>(Query001.Sql, franchiseGroupId)
                            select r).ToList();

            // The dimension is built from the pending rows themselves, so only offices with at
            // least one pending sale appear. The first row per BranchOfficeId supplies the names
            // and codes.
            var branchOffices = (from r in pendingSales.Distinct(new EqualityBranchOffice())
                                 select new BranchOffice
                                      {
                                          BranchOfficeId = r.BranchOfficeId,
                                          BranchOfficeName = r.BranchOfficeName,
                                          FranchiseGroupName = r.FranchiseGroupName,
                                          FranchiseGroupId = r.FranchiseGroupId,
                                          BranchOfficeCode = r.BranchOfficeCode,
                                          FranchiseGroupCode = r.FranchiseGroupCode,
                                      }).ToList();

            // Boundaries are now, now minus 3 days and now minus 6 days in local time.
            // DateTime.Now is read three times, so they can differ by a few ticks. Each cast to
            // DateTimeOffset below applies the local offset.
            var range = new[] { DateTime.Now, DateTime.Now.AddDays(-3), DateTime.Now.AddDays(-6) };

            var report004 = new Report004
                                {
                                    Dimensions =
                                        {
                                            BranchOffice = branchOffices
                                        },
                                    Measures =
                                        {
                                            CountLevel1Pendings = (from r in branchOffices
                                                                   select new OneDimension<Guid, int>
                                                                          {
                                                                              // Level 1 counts pendings strictly between now−3d
                                                                              // and now. A sale pending 1 day lands here, one
                                                                              // pending 4 days goes to level 2, and one pending 7
                                                                              // days goes to level 3. A date exactly on a
                                                                              // boundary, or later than now, matches neither
                                                                              // neighbouring level.
                                                                              Id1 = r.BranchOfficeId,
                                                                              Value =
                                                                                  pendingSales.Count(
                                                                                      s =>
                                                                                      s.PendingDate <
                                                                                      (DateTimeOffset)range[0] &&
                                                                                      s.PendingDate >
                                                                                      (DateTimeOffset)range[1] &&
                                                                                      s.BranchOfficeId.Equals(r.BranchOfficeId))
                                                                          }).ToList(),
                                            CountLevel2Pendings = (from r in branchOffices
                                                                   select new OneDimension<Guid, int>
                                                                   {
                                                                       // Level 2 counts pendings strictly between now−6d
                                                                       // and now−3d for this office, again excluding both
                                                                       // boundary instants.
                                                                       Id1 = r.BranchOfficeId,
                                                                       Value =
                                                                           pendingSales.Count(
                                                                               s =>
                                                                               s.PendingDate <
                                                                               (DateTimeOffset)range[1] &&
                                                                               s.PendingDate >
                                                                               (DateTimeOffset)range[2] &&
                                                                               s.BranchOfficeId.Equals(r.BranchOfficeId))
                                                                   }).ToList(),
                                            CountLevel3Pendings = (from r in branchOffices
                                                                   select new OneDimension<Guid, int>
                                                                      {
                                                                          // Level 3 has no lower bound, so it counts every
                                                                          // pending older than now−6d for this office.
                                                                          Id1 = r.BranchOfficeId,
                                                                          Value =
                                                                              pendingSales.Count(
                                                                                  s =>
                                                                                  s.PendingDate <
                                                                                  (DateTimeOffset)range[2] &&
                                                                                  s.BranchOfficeId.Equals(r.BranchOfficeId))
                                                                      }).ToList()
                                        }
                                };

            //// Add result.
            report004.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.PendingsCountTotal.Code, pendingSales.Count().ToString(CultureInfo.InvariantCulture)));
            // The overall total counts every row, so it can exceed the sum of the three levels
            // when a row falls on a boundary or after now.
            report004.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.Level1PendingsCountTotal.Code, report004.Measures.CountLevel1Pendings.Sum(r => r.Value).ToString(CultureInfo.InvariantCulture)));
            report004.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.Level2PendingsCountTotal.Code, report004.Measures.CountLevel2Pendings.Sum(r => r.Value).ToString(CultureInfo.InvariantCulture)));
            report004.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.Level3PendingsCountTotal.Code, report004.Measures.CountLevel3Pendings.Sum(r => r.Value).ToString(CultureInfo.InvariantCulture)));
            return report004;
        }

        /// <summary>
        /// Reports points owed over the last 90 UTC days: a per-day measure plus a balance before
        /// the window and a final figure.
        /// </summary>
        public Report005 GetReport005()
        {
            // Midnight UTC of today minus 90 days. For example, if today is day T, dateFrom is
            // T−90.
            var dateFrom = DateTime.UtcNow.Date.AddDays(-90);
            // Materialized once, so the measure list and the total below come from the same rows.
            var points = (from r in this.Context.ExecuteQuery<Query006>(Query006.Sql, dateFrom)
                          select r).ToList();
            // Fills 90 dates from dateFrom+1 through today: i=1 gives T−89 and i=90 gives T. The
            // dateFrom day itself is not in the list.
            var dates = new List<DateTime>(90);
            for (int i = 1; i <= 90; i++)
            {
                dates.Add(dateFrom.AddDays(i));
            }

            // The date dimension always has 90 entries, while PointsDue holds only the LogDate
            // values the query returned.
            var report005 = new Report005 {
                Dimensions = { Date = dates },
                Measures =
                    {
                        PointsDue = (from r in points
                                     select new OneDimension<DateTime, int>
                                            {
                                                Id1 = r.LogDate,
                                                Value = r.Points
                                            }).ToList()
                    }
            };

            //// Result ---
            var pointsBefore = this.ViewCustomerPointsLog.Query(r => r.LogDate < dateFrom.AddDays(1)).Sum(r => (int?)r.Points) ?? 0;
            // pointsBefore sums log points dated before dateFrom+1, which is the dateFrom day and
            // everything earlier. The int? cast makes an empty set sum to null, which ?? turns
            // into 0. pointsDue then adds the window's query points to that base.
            int pointsDue = pointsBefore + points.Sum(r => r.Points);

            //// Add result.
            report005.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.PointsDueToDate.Code, pointsBefore.ToString(CultureInfo.InvariantCulture)));
            // Under the ToDate code this report stores dateFrom, the start of the window. It is
            // formatted as a DateTime, not a DateTimeOffset.
            report005.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, dateFrom.ToString(CultureInfo.InvariantCulture)));
            report005.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.PointsDue.Code, pointsDue.ToString(CultureInfo.InvariantCulture)));

            return report005;
        }

        /// <summary>
        /// Treats two Query001 rows as equal when their BranchOfficeId matches, so Distinct yields
        /// one row per office. Hashing uses the same id to stay consistent with Equals.
        /// </summary>
        private class EqualityBranchOffice : IEqualityComparer<Query001>
        {
            public bool Equals(Query001 x, Query001 y)
            {
                return x.BranchOfficeId == y.BranchOfficeId;
            }

            public int GetHashCode(Query001 obj)
            {
                return obj.BranchOfficeId.GetHashCode();
            }
        }

        /// <summary>
        /// Treats two Query002 rows as equal when their ExchangeOptionId matches, so Distinct in
        /// GetReport002 yields one row per exchange option. Hashing uses the same id to stay
        /// consistent with Equals.
        /// </summary>
        private class EqualityExchange : IEqualityComparer<Query002>
        {
            public bool Equals(Query002 x, Query002 y)
            {
                return x.ExchangeOptionId == y.ExchangeOptionId;
            }

            public int GetHashCode(Query002 obj)
            {
                return obj.ExchangeOptionId.GetHashCode();
            }
        }
    }
}
