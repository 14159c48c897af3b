/*
 * Builds two reports for the ReportService partial class. GetReport023 runs Query028 over a day
 * range and turns each row into a customer pending affiliation, plus a per-parent-location count.
 * GetReport024 runs Query029 with the client's current UTC offset. It splits the alert rows into
 * branch offices, customers and sale days, and into five measures filtered by alert type. Each
 * method runs its query once and materializes it with ToList, then projects that same list several
 * times. After the report object is built, the input parameters are appended to InputData, and
 * GetReport023 also appends a total to ResultData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VallaLio.Seed.Core;
using VallaLio.Seed.CodeTable;
using System.Data.SqlClient;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;
using VallaLio.Solution.SmartLoyalty.Code.CodeConst;

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    internal partial class ReportService : DomainService
    {
        #region PointReport
        /// <summary>
        /// Obtiene los clientes pendientes de afiliación
        /// </summary>
        public Report023 GetReport023(int? regionId, DateTimeOffset sinceDate, DateTimeOffset toDate)
        {
            // Both bounds are cut to midnight with Date, which drops the time of day and the
            // offset. The upper bound becomes the midnight after toDate, so a toDate at 15:00 on
            // some day becomes 00:00 of the next day. ToList produces the single list that both
            // projections and the final Count read.
            List<Result028> customerList = Context.ExecuteQuery<Result028, Query028>(regionId, sinceDate.Date, toDate.Date.AddDays(1)).ToList();

            // The nested initializer form Dimensions = { ... } sets properties on the Dimensions
            // object that Report023 already holds rather than creating a new one. If that object
            // were null, this line would throw a NullReferenceException.
            var result = new Report023()
            {
                Dimensions =
                {
                    CustomerPendingAffiliate = (from cpa in customerList
                                                select new CustomerPendingAffiliate()
                                                {
                                                    // One CustomerPendingAffiliate is created per query
                                                    // row with no de-duplication. Each field copies the
                                                    // row column of the same meaning, with the
                                                    // CustPendAffiliate prefix dropped from the name.
                                                    CustPendAffiliateId = cpa.CustPendAffiliateId,
                                                    FirstName = cpa.CustPendAffiliateName,
                                                    LastName = cpa.CustPendAffiliateLastName,
                                                    BirthDate = cpa.CustPendAffiliateBirthDate,
                                                    GenderCode = cpa.CustPendAffiliateGenderCode,
                                                    UidCode = cpa.CustPendAffiliateUidCode,
                                                    UidSerie = cpa.CustPendAffiliateUidSerie,
                                                    EMail = cpa.CustPendAffiliateEMail,
                                                    ActivatedDate = cpa.CustPendAffiliateActivatedDate,
                                                    AddressApartment = cpa.CustPendAffiliateAddressApartment,
                                                    AddressFloor = cpa.CustPendAffiliateAddressFloor,
                                                    AddressStreet = cpa.CustPendAffiliateAddressStreet,
                                                    AddressStreetNumber = cpa.CustPendAffiliateAddressStreetNumber,
                                                    AddressZipCode = cpa.CustPendAffiliateAddressZipCode,
                                                    AddressLocationId = cpa.CustPendAffiliateAddressLocationId,
                                                    AddressNeighborhood = cpa.CustPendAffiliateAddressNeighborhood,
                                                    LocationName = cpa.CustPendAffiliateLocationName,
                                                    LocationTypeCode = cpa.CustPendAffiliateLocationTypeCode,
                                                    ParentLocationId = cpa.CustPendAffiliateParentLocationId,
                                                    ParentLocationName = cpa.CustPendAffiliateParentLocationName,
                                                    RegionId = cpa.RegionId,
                                                    RegionName = cpa.RegionName
                                                }).ToList(),
                },
                Measures =
                {
                    CostumerPendingAffiliateByDate = (from c in customerList
                                                      select new OneDimension<int, int>()
                                                      {
                                                          // Each row yields a pair: the parent location id and
                                                          // that row's CustPendAffiliateCount. Distinct runs
                                                          // without a comparer, so duplicates collapse only as
                                                          // far as OneDimension's own equality treats them as
                                                          // equal.
                                                          Id1 = c.CustPendAffiliateParentLocationId,
                                                          Value = c.CustPendAffiliateCount,
                                                      }).Distinct().ToList(),
                },
            };

            // The invariant culture keeps the stored date text independent of the current thread
            // culture.
            result.InputData.Add(new KeyValuePair<string, string>(ReportAttribute.SinceDate.Code, sinceDate.ToString(CultureInfo.InvariantCulture)));
            result.InputData.Add(new KeyValuePair<string, string>(ReportAttribute.ToDate.Code, toDate.ToString(CultureInfo.InvariantCulture)));

            // The total is the number of rows returned by the query, not the sum of the
            // CustPendAffiliateCount values used in the measure above.
            result.ResultData.Add(new KeyValuePair<string, string>(ReportAttribute.PendingCustomerCountTotal.Code, customerList.Count.ToString(CultureInfo.InvariantCulture)));

            return result;
        }
        #endregion
        #region ActivityReport

        /// <summary>
        /// devuelve todos los datos de las correspondientes alarmas para el reporte 024
        /// </summary>
        public Report024 GetReport024(int? regionId, Guid? franchiseGroupId, DateTimeOffset sinceDate, DateTimeOffset toDate, string timeZoneParam)
        {
            // The parameter must be a string in the format produced by
            // TimeZoneInfo.ToSerializedString. A malformed value throws here, before any query is
            // run.
            TimeZoneInfo clientTimeZoneInfo = TimeZoneInfo.FromSerializedString(timeZoneParam);

            // Unlike GetReport023, sinceDate and toDate keep their time and offset, and only
            // toDate is moved forward one day. The last argument is the client zone's offset at
            // the present moment, formatted with zzz, so a zone three hours behind UTC gives
            // "-03:00". Because the offset is taken for DateTime.UtcNow, it reflects whatever
            // daylight saving rule applies now, not the rule in force during the report range.
            List<Result029> saleList = Context
                .ExecuteQuery<Result029, Query029>(regionId, 
                                                  franchiseGroupId, 
                                                  sinceDate, 
                                                  toDate.AddDays(1),
                                                  DateTimeOffset.UtcNow.ToOffset(clientTimeZoneInfo.GetUtcOffset(DateTime.UtcNow)).ToString("zzz", CultureInfo.InvariantCulture))
                .ToList();

            // Dimensions is filled through a nested initializer on the existing object. Measures,
            // by contrast, is replaced with a new Report024Measure.
            var result = new Report024()
            {
                Dimensions =
                {
                    BranchOffice = (from b in saleList
                                    select new BranchOffice()
                                    {
                                        // One BranchOffice is projected per alert row, and
                                        // EqualityBranchOffice collapses repeats. The branch's
                                        // city, state and region go into LocationName, StateName
                                        // and RegionName.
                                        FranchiseGroupId = b.FranchiseGroupId,
                                        FranchiseGroupCode = b.FranchiseGroupCode,
                                        FranchiseGroupName = b.FranchiseGroupName,
                                        BranchOfficeId = b.BranchOfficeId,
                                        BranchOfficeCode = b.BranchOfficeCode,
                                        BranchOfficeName = b.BranchOfficeName,
                                        LocationName = b.BranchOfficeCity,
                                        StateName = b.BranchOfficeState,
                                        RegionName = b.BranchOfficeRegion,
                                    }).Distinct(new EqualityBranchOffice()).ToList(),
                    Customer = (from c in saleList
                                select new ReportCustomer()
                                {
                                    // Customers are projected together with the branch they were
                                    // seen at, and EqualityReportAlertCustomer decides which
                                    // entries count as repeats.
                                    BranchOfficeId = c.BranchOfficeId,
                                    BranchOfficeCode = c.BranchOfficeCode,
                                    BranchOfficeName = c.BranchOfficeName,
                                    CustomerUidCode = c.UidCode,
                                    CustomerUidSerie = c.UidSerie,
                                    FirstName = c.FirstName,
                                    LastName = c.LastName,
                                }).Distinct(new EqualityReportAlertCustomer()).ToList(),
                    SaleDate = (from d in saleList
                                select new Day()
                                {
                                    // The Id uses the same yyyyMMdd text as Id3 in every measure
                                    // below, which is what ties a measure entry to its Day.
                                    // ConstructDateFromWeekId receives the alert week number
                                    // twice: with true for WeekStars and with false for WeekEnds.
                                    Date = d.SaleDate.Date,
                                    Id = d.SaleDate.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                                    WeekStars = ConstructDateFromWeekId(d.AlertWeekNumber, true),
                                    WeekEnds = ConstructDateFromWeekId(d.AlertWeekNumber, false)
                                }).Distinct(new EqualityDay()).ToList(),
                },
                Measures = new Report024Measure()
                {
                    MaxDailyFrequency = (from d in saleList
                                         where d.AlertType.Equals(AlertType.MaxByDay.Code)
                                         select new ThreeDimension<Guid, string, string, int>()
                                         {
                                             // Each measure keeps only rows of its own alert type,
                                             // and all five use the same key shape. Id1 is the
                                             // branch id. Id2 joins the uid code and serie with a
                                             // colon, so code "A" and serie "7" give "A:7". Id3 is
                                             // the sale day as yyyyMMdd.
                                             Id1 = d.BranchOfficeId,
                                             Id2 = d.UidCode + ":" + d.UidSerie,
                                             Id3 = d.SaleDate.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                                             Value = d.SalesCount,
                                         }).ToList(),
                    MaxPointsBySale = (from d in saleList
                                       where d.AlertType.Equals(AlertType.PointsBySale.Code)
                                       select new ThreeDimension<Guid, string, string, int>()
                                       {
                                           // The same key is built for PointsBySale rows, and
                                           // Value is again taken from SalesCount, as it is for
                                           // every alert type in this report.
                                           Id1 = d.BranchOfficeId,
                                           Id2 = d.UidCode + ":" + d.UidSerie,
                                           Id3 = d.SaleDate.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                                           Value = d.SalesCount,
                                       }).ToList(),

                    MaxPromotionsBySale = (from d in saleList
                                           where d.AlertType.Equals(AlertType.PromotionsBySale.Code)
                                           select new ThreeDimension<Guid, string, string, int>()
                                           {
                                               // Only PromotionsBySale rows are kept, with the same
                                               // key and value as the other measures.
                                               Id1 = d.BranchOfficeId,
                                               Id2 = d.UidCode + ":" + d.UidSerie,
                                               Id3 = d.SaleDate.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                                               Value = d.SalesCount,
                                           }).ToList(),
                    MaxKgByBuy = (from d in saleList
                                  where d.AlertType.Equals(AlertType.KgBySale.Code)
                                  select new ThreeDimension<Guid, string, string, int>()
                                  {
                                      // Only KgBySale rows are kept, and the value is still the
                                      // integer SalesCount.
                                      Id1 = d.BranchOfficeId,
                                      Id2 = d.UidCode + ":" + d.UidSerie,
                                      Id3 = d.SaleDate.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                                      Value = d.SalesCount,
                                  }).ToList(),
                    MaxFrequencyByWeek = (from d in saleList
                                          where d.AlertType.Equals(AlertType.SalesByWeek.Code)
                                          select new ThreeDimension<Guid, string, string, int>()
                                          {
                                              // The weekly alert is still keyed by the sale day in
                                              // Id3. The week itself appears only through
                                              // WeekStars and WeekEnds on the matching Day.
                                              Id1 = d.BranchOfficeId,
                                              Id2 = d.UidCode + ":" + d.UidSerie,
                                              Id3 = d.SaleDate.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                                              Value = d.SalesCount,
                                          }).ToList()
                   },
            };

            // The parameterless ToString uses the current thread culture, unlike GetReport023, so
            // the stored text can change with the culture.
            result.InputData.Add(new KeyValuePair<string, string>(ReportAttribute.SinceDate.Code, sinceDate.ToString()));
            result.InputData.Add(new KeyValuePair<string, string>(ReportAttribute.ToDate.Code, toDate.ToString()));
            // A null regionId yields an empty string, since Nullable ToString returns "" when
            // there is no value.
            result.InputData.Add(new KeyValuePair<string, string>(ReportAttribute.RegionId.Code, regionId.ToString()));

            // This report adds no ResultData entries, so only the input parameters are recorded
            // alongside the dimensions and measures.
            return result;
        }
        #endregion
    }
}
