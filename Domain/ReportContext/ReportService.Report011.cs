/*
 * Builds Report011, a per-branch-office summary of pending cards, customers and days in the
 * program, optionally limited to one franchise group and a date range. Three queries supply
 * customer counts, pending cards and branch office details. The branch offices become the report's
 * dimension, and each measure holds one value per office, keyed by BranchOfficeId. Pending cards
 * are split into three age levels measured back from today's UTC date. Totals are then appended to
 * ResultData as invariant-culture strings.
 */
using VallaLio.Seed.Core;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VallaLio.Solution.SmartLoyalty.Code;

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    internal partial class ReportService : DomainService
    {
        public Report011 GetReport011(Guid? franchiseGroupId, DateTimeOffset? sinceDate, DateTimeOffset? toDate)
        {          
            // The end becomes midnight of the following day and is used as an exclusive bound, so
            // a toDate of the 10th at 15:00 becomes the 11th at 00:00 and the whole 10th is
            // included. A null end stays null.
            DateTimeOffset? to = toDate == null ? null : (DateTimeOffset?)toDate.Value.AddDays(1).Date;

            // Only the customer counts use the date range; the pending cards and branch details
            // are filtered by franchise group alone.
            var customerCounts = Context.ExecuteQuery<Result030, Query030>(sinceDate, to, franchiseGroupId).ToList();

            var pendingCards = Context.ExecuteQuery<Result001, Query001>(franchiseGroupId).ToList();

            var branchOfficeDetails = Context.ExecuteQuery<Result010, Query010>(franchiseGroupId).ToList();

            // One dimension entry is created for each branch detail row, and the measures below
            // are built from the same rows, so their entries line up with these offices.
            var branchOfficeEntities = branchOfficeDetails.Select(r => new BranchOffice
            {
                BranchOfficeId = r.BranchOfficeId,                
                BranchOfficeName = r.BranchOfficeName,
                FranchiseGroupName = r.FranchiseGroupName,
                FranchiseGroupId = r.FranchiseGroupId,
                BranchOfficeCode = r.BranchOfficeCode,
                FranchiseGroupCode = r.FranchiseGroupCode
            }).ToList();
            
            // range[0] is three days before today's UTC date and range[1] is six days before. With
            // today as the 20th, level 1 takes pending dates after the 17th, level 2 takes dates
            // after the 14th up to the 17th, and level 3 takes the 14th and earlier.
            DateTime[] range = { DateTimeOffset.UtcNow.Date.AddDays(-3), DateTimeOffset.UtcNow.Date.AddDays(-6) };

            // Days in program counts whole days since activation against DateTimeOffset.Now, with
            // TimeSpan.Days dropping any partial day. The customer counts are a left join: an
            // office with no count row gets 0, and an office with several rows gets several
            // entries.
            Report011 result = new Report011
            {
                Dimensions =
                {
                    BranchOffice=branchOfficeEntities
                },
                Measures =
                {
                    CountLevel1Pendings = branchOfficeEntities.Select(r => new OneDimension<Guid, int>
                    {
                        Id1 = r.BranchOfficeId,
                        Value = pendingCards.Count(s => s.PendingDate.Date > range[0] && s.BranchOfficeId.Equals(r.BranchOfficeId))
                    }).ToList(),
                    CountLevel2Pendings = branchOfficeEntities.Select(r => new OneDimension<Guid, int>
                    {
                        Id1 = r.BranchOfficeId,
                        Value = pendingCards.Count(s => s.PendingDate.Date <= range[0] && s.PendingDate.Date > range[1] && s.BranchOfficeId.Equals(r.BranchOfficeId))
                    }).ToList(),
                    CountLevel3Pendings = branchOfficeEntities.Select(r => new OneDimension<Guid, int>
                    {
                        Id1 = r.BranchOfficeId,
                        Value = pendingCards.Count(s => s.PendingDate.Date <= range[1] && s.BranchOfficeId.Equals(r.BranchOfficeId))
                    }).ToList(),
                    CountDaysInProgram = branchOfficeDetails.Select(r => new OneDimension<Guid, int>
                    {
                        Id1 = r.BranchOfficeId,
                        Value = (DateTimeOffset.Now.Subtract(r.BranchOfficeActivatedDate)).Days
                    }).ToList(),
                    CountCustomers = branchOfficeDetails.GroupJoin(customerCounts, bo => bo.BranchOfficeId, cc => cc.BranchOfficeId,(bo, join1) => new {bo, join1} )
                    .SelectMany(a => a.join1.DefaultIfEmpty(), (a, j1) => new OneDimension<Guid, int>
                    {
                        Id1 = a.bo.BranchOfficeId,                       
                        Value = j1 != null ? j1.CountCustomers : 0
                    }).ToList()
                }
            };

            // This total counts every pending row, including rows whose office is not among the
            // branch rows. Because those rows fall into no level, this total can exceed the sum of
            // the three levels.
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.PendingsCountTotal.Code , pendingCards.Count().ToString(CultureInfo.InvariantCulture)));
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.Level1PendingsCountTotal.Code , result.Measures.CountLevel1Pendings.Sum(r => r.Value).ToString(CultureInfo.InvariantCulture)));
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.Level2PendingsCountTotal.Code , result.Measures.CountLevel2Pendings.Sum(r => r.Value).ToString(CultureInfo.InvariantCulture)));
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.Level3PendingsCountTotal.Code , result.Measures.CountLevel3Pendings.Sum(r => r.Value).ToString(CultureInfo.InvariantCulture)));
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotal.Code, result.Measures.CountCustomers.Sum(r=>r.Value).ToString(CultureInfo.InvariantCulture)));
            // The days total is the largest value across offices rather than a sum, and it is 0
            // when there are no offices.
            result.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.TotalCountDaysInProgram.Code, result.Measures.CountDaysInProgram.Count > 0 ? result.Measures.CountDaysInProgram.Max(r=>r.Value).ToString(CultureInfo.InvariantCulture) : 0.ToString(CultureInfo.InvariantCulture)));

            return result;
        }
    }
}
