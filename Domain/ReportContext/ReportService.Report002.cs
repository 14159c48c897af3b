/*
 * Builds report 002 by running one query for exchange counts in a date range, optionally narrowed
 * by franchise group and region. It then reshapes the flat result rows into deduplicated branch
 * office and exchange option dimensions, plus a count measure keyed by branch office and exchange
 * option. It also records the requested dates and the overall exchange total.
 */
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Compose;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using VallaLio.Seed.NLayer.Core.QueryExtension;
using VallaLio.Seed.Core;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Business.Membership.Core.Shared.Messages;

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    partial class ReportService : DomainService
    {
        /// <summary>
        /// The nullable franchise group and region ids are passed straight through as query
        /// parameters, so how a null filter behaves is decided by Query002.
        /// </summary>
        public Report002 GetReport002(DateTimeOffset sinceDate, DateTimeOffset toDate, Guid? franchiseGroupId, int? regionId)
        {
            // The parameters are positional and must match Query002's order. sinceDate is cut to
            // midnight of its day, and toDate moves to midnight of the next day, so a range whose
            // ends fall on the same day still spans a full day. ToList runs the query once,
            // because the rows are enumerated four times below.
            List<Result002> result = Context.ExecuteQuery<Result002, Query002>(
                                                new object[] { sinceDate.Date, toDate.AddDays(1).Date, franchiseGroupId, regionId}).ToList();

            // Dimensions, Measures, InputData and ResultData use nested initializers without new,
            // so Report002 must already create them; the items are added to those objects. Each
            // row repeats its branch office and exchange option, which is why the dimensions pass
            // through Distinct with the equality comparers. The measure keeps one entry per row.
            // The total sums every row and is 0 when no rows return. InputData stores the caller's
            // original, unadjusted dates.
            return new Report002
            {
                Dimensions = 
                { 
                    BranchOffice = result.Select(r =>
                                            new VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension.BranchOffice()
                                            {
                                                BranchOfficeId = r.BranchOfficeId,
                                                BranchOfficeName = r.BranchOfficeName,
                                                FranchiseGroupName = r.FranchiseGroupName,
                                                FranchiseGroupId = r.FranchiseGroupId, 
                                                BranchOfficeCode = r.BranchOfficeCode,
                                                FranchiseGroupCode = r.FranchiseGroupCode,
                                                LocationName = r.LocationBranchOfficeName,
                                                StateName = r.StateBranchOfficeName,
                                                RegionName = r.RegionName,
                                                RegionId = r.RegionId,
                                                LocationId = r.LocationBranchOfficeId,
                                                StateId = r.StateBranchOfficeId

                                            }).Distinct(new EqualityBranchOffice()).ToList(),
                    Exchange = result.Select(r => new VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension.ExchangeOption()
                    {
                        ExchangeOptionId = r.ExchangeOptionId,
                        ExchangeOptionName = r.ExchangeOptionName
                    }).Distinct(new EqualityExchangeOption()).ToList()
                },
                Measures =
                {
                    CountExchanges = result.Select(r=> new TwoDimension<Guid, int, int>
                                                { 
                                                    Id1 = r.BranchOfficeId , 
                                                    Id2 = r.ExchangeOptionId, 
                                                    Value = r.CountExchanges
                                                }).ToList()
                },
                InputData = { new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString(CultureInfo.InvariantCulture)),
                              new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString(CultureInfo.InvariantCulture))},
                ResultData = { new KeyValuePair<string, string>(CodeConst.ReportAttribute.ExchangesCountTotal.Code, result.Sum(r => r.CountExchanges).ToString(CultureInfo.InvariantCulture))}
            };
        }
    }
}
