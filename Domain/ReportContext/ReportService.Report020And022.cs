/*
 * Builds two reporting snapshots from read-only queries run through the shared Context: a
 * per-branch customer count report, and a franchise group and branch directory with activity
 * measures over a trailing sixty-day UTC window. Each method materializes its query results into
 * lists first and then shapes them into the report's Dimensions, Measures, InputData and
 * ResultData collections. Summary totals are added to ResultData only after the report object is
 * fully built, because they are computed from its finished dimension and measure lists.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using VallaLio.Solution.SmartLoyalty.Code;
    using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
    using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
    using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;
    using VallaLio.Solution.SmartLoyalty.Domain.Query;
    using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Compose;
    using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;

    internal partial class ReportService : DomainService
    {
        /// <summary>
        /// Runs one query and derives both the branch dimension and the customer measure from the
        /// same rows, so they always describe the same result set.
        /// </summary>
        public Report020 GetReport020()
        {
            // Materialized with ToList so that the three enumerations below do not each re-run the
            // query.
            var queryData = Context.ExecuteQuery<Result022, Query022>().ToList();
            // Branch rows are deduplicated with EqualityBranchOffice, but TotalCustomer keeps one
            // entry per query row without deduplication.
            var report020 = new Report020
            {
                Dimensions =
                {
                    BranchOffice = queryData
                                .Select(d => new BranchOffice
                                {
                                    FranchiseGroupId = d.FranchiseGroupId,
                                    FranchiseGroupCode = d.FranchiseGroupCode,
                                    FranchiseGroupName = d.FranchiseGroupName,
                                    BranchOfficeId = d.BranchOfficeId,
                                    BranchOfficeCode = d.BranchOfficeCode,
                                    BranchOfficeName = d.BranchOfficeName
                                }).Distinct(new EqualityBranchOffice()).ToList()
                },
                Measures =
                {
                    TotalCustomer = queryData.Select(d => new OneDimension<Guid, Int32>{
                        Id1 = d.BranchOfficeId,
                        Value = d.TotalCustomer
                    }).ToList()
                }
            };
            // Counts distinct franchise group ids across the deduplicated branches. For example,
            // branches under groups A, A and B give "2". Invariant culture keeps the number format
            // independent of the server locale.
            report020.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.FranchiseGroupTotal.Code, report020.Dimensions.BranchOffice.Select(d => d.FranchiseGroupId).Distinct().Count().ToString(CultureInfo.InvariantCulture)));
            // Sums TotalCustomer over every row. An empty result yields "0" for both totals.
            report020.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotal.Code, report020.Measures.TotalCustomer.Sum(d => d.Value).ToString(CultureInfo.InvariantCulture)));
            return report020;
        }

        /// <summary>
        /// Loads all group, branch and phone data plus four date-bounded activity queries up front,
        /// then joins phones to their owner in memory.
        /// </summary>
        public Report022 GetReport022()
        {
            // The window starts at UTC midnight sixty days before today.
            var sinceDate = DateTimeOffset.UtcNow.Date.AddDays(-60);
            // The end bound is next UTC midnight, so activity from all of today falls inside the
            // window.
            var toDate = DateTimeOffset.UtcNow.Date.AddDays(1);
            // Each query is materialized immediately. The phone lists are scanned once per group
            // or branch in the Where clauses below.
            var queryData = Context.ExecuteQuery<Result026, Query026A>().ToList();
            var queryFranchiseGroupPhones = Context.ExecuteQuery<Result026, Query026B>().ToList();
            var queryBranchOffice = Context.ExecuteQuery<Result026, Query026C>().ToList();
            var queryBranchOfficePhones = Context.ExecuteQuery<Result026, Query026D>().ToList();
            var queryCardAffiliated = Context.ExecuteQuery<Result026, Query026E>(sinceDate, toDate).ToList();
            var queryCustomerAffiliated = Context.ExecuteQuery<Result026, Query026G>(sinceDate, toDate).ToList();
            var querySale = Context.ExecuteQuery<Result026, Query026H>(sinceDate, toDate).ToList();
            var queryCustomerSale = Context.ExecuteQuery<Result026, Query026I>(sinceDate, toDate).ToList();
            // Null address parts are replaced with empty strings. A group or branch with no
            // matching phone rows gets an empty Phones list rather than null.
            var report022 = new Report022 {
                Dimensions =
                {
                    FranchiseGroup = queryData.Select(d=>new FranchiseGroupComplete{
                        FranchiseGroupId = d.FranchiseGroupId,
                        FranchiseGroupName = d.FranchiseGroupName,
                        FranchiseGroupCode = d.FranchiseGroupCode,
                        FranchiseGroupEmail = d.FranchiseGroupEmail,
                        Street = d.Street ?? String.Empty,
                        StreetNumber = d.StreetNumber ?? string.Empty,
                        Floor = d.Floor ?? string.Empty,
                        Apartment = d.Apartment ?? string.Empty,
                        Neighborhood = d.Neighborhood ?? string.Empty,
                        City = d.City ?? string.Empty,
                        State = d.State ?? string.Empty,
                        Country = d.Country ?? string.Empty,
                        Region = d.Region ?? string.Empty,
                        Phones = queryFranchiseGroupPhones.Where(d1 => d1.FranchiseGroupId == d.FranchiseGroupId).Select(d1 => d1.Phone).ToList()
                        
                    }).ToList(),
                    BranchOffice = queryBranchOffice.Select(d=>new BranchOfficeComplete{
                        FranchiseGroupId = d.FranchiseGroupId,
                        BranchOfficeId = d.BranchOfficeId,
                        BranchOfficeName = d.BranchOfficeName,
                        BranchOfficeCode = d.BranchOfficeCode,
                        Street = d.Street ?? String.Empty,
                        StreetNumber = d.StreetNumber ?? string.Empty,
                        Floor = d.Floor ?? string.Empty,
                        Apartment = d.Apartment ?? string.Empty,
                        Neighborhood = d.Neighborhood ?? string.Empty,
                        City = d.City ?? string.Empty,
                        State = d.State ?? string.Empty,
                        Country = d.Country ?? string.Empty,
                        Region = d.Region ?? string.Empty,
                        Phones = queryBranchOfficePhones.Where(d1 => d1.BranchOfficeId == d.BranchOfficeId).Select(d1 => d1.Phone).ToList(),
                        ActivatedDate = d.ActivatedDate,
                        DeactivatedDate = d.DeactivatedDate
                    }).ToList()
                },
                Measures = {
                    CardCount = queryCardAffiliated.Select(c=> new TwoDimension<Guid,Guid,int>{
                        Id1 = c.FranchiseGroupId,
                        Id2 = c.BranchOfficeId,
                        Value = c.CardCount
                    }).ToList(),
                    SaleCount = querySale.Select(c=> new TwoDimension<Guid,Guid,int>{
                        Id1 = c.FranchiseGroupId,
                        Id2 = c.BranchOfficeId,
                        Value = c.SaleCount
                    }).ToList(),

                    CustomerAffiliatedCount = queryCustomerAffiliated.Select(c=> new TwoDimension<Guid,Guid,int>{
                        Id1 = c.FranchiseGroupId,
                        Id2 = c.BranchOfficeId,
                        Value = c.BranchOfficeCustomerCount
                    }).ToList(),
                    TotWeightGrams = querySale.Select(c=> new TwoDimension<Guid,Guid,int>{
                        Id1 = c.FranchiseGroupId,
                        Id2 = c.BranchOfficeId,
                        Value = c.TotWeightGrams
                    }).ToList(),
                    DifferentCustomerWithSalesCount = queryCustomerSale.Select(c=> new TwoDimension<Guid,Guid,int>{
                        Id1 = c.FranchiseGroupId,
                        Id2 = c.BranchOfficeId,
                        Value = c.CountDifferentCustomerByBranchOffice
                    }).ToList()
                },
                InputData = {
                    new KeyValuePair<string, string>(CodeConst.ReportAttribute.GenerationDate.Code,DateTimeOffset.UtcNow.Date.ToString(CultureInfo.InvariantCulture)),
                    new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString(CultureInfo.InvariantCulture)),
                    new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, DateTimeOffset.UtcNow.Date.ToString(CultureInfo.InvariantCulture)),

                }
            };
            // Totals are plain row counts of the dimension lists, so repeated rows in a query
            // result would each be counted.
            report022.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.FranchiseGroupTotal.Code, report022.Dimensions.FranchiseGroup.Count.ToString(CultureInfo.InvariantCulture)));
            report022.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.BranchOfficeTotal.Code, report022.Dimensions.BranchOffice.Count.ToString(CultureInfo.InvariantCulture)));
            // The returned report holds its own lists. No query is re-run after this point.
            return report022;

        }
    }
}
