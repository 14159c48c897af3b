/*
 * Nested comparer that treats two ReportCustomer values as the same when their customer code and
 * series and their BranchOfficeId all match. Hash-based collections given this comparer, such as
 * Distinct or a HashSet, keep one entry per customer per branch. The same customer at two branches
 * stays as two entries. Equals and GetHashCode build their string keys from the same fields, so
 * values that compare equal always hash alike.
 */
using System.Collections.Generic;
using System.Data.Entity;
using VallaLio.Business.Core.Domain.Provider;
using VallaLio.Business.Membership.Core.Shared.Provider.BusinessRule;
using VallaLio.Business.Membership.Core.Shared.Provider.Contract;
using VallaLio.Domain.BussinessRule;
using VallaLio.Domain.Infrastructure;
using VallaLio.Domain.SF.Membership;
using VallaLio.Domain.VallaLioMembership;
using VallaLio.Kernel.Types.Cache;
using VallaLio.Seed.Core.NLayer.Domain.Query;
using VallaLio.Seed.Core.NLayer.Domain.Service.Query;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Core.Shared;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext.Shared;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext.Shared;
using System.Data.SqlTypes;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;
using VallaLio.Seed.Core.Domain;
using VallaLio.Seed.Extend.Validator.DataAnnotations;
using VallaLio.Seed.Core;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.StaffContext;
using VallaLio.Solution.SmartLoyalty.Domain.RegionContext;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext.Shared;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Business.Core.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.FactContext;
using VallaLio.Solution.SmartLoyalty.Domain.ReportContext;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Seed.Extend.Utils.Helpers;
using VallaLio.Solution.SmartLoyalty.Domain.PromotionContext;
using VallaLio.Solution.SmartLoyalty.Domain.PromotionContext.Shared;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Service.PromotionContext;
using VallaLio.Business.Product.Core.Domain.Provider.BusinessRule;
using VallaLio.Business.Product.Core.Domain.Provider.Error;
using VallaLio.Solution.SmartLoyalty.Service.PromotionContext.Messages.Command;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext;
using System.Collections;

using VallaLio.Business.Core.Domain.Provider.Error;
using VallaLio.Business.Core.Domain.Provider.Error.Membership;
using VallaLio.Seed.NLayer.Domain.Service.Rule;
using VallaLio.Solution.SmartLoyalty.Domain.FactContext.Shared;
using VallaLio.Solution.SmartLoyalty.Domain.PersonContext;
using VallaLio.Solution.SmartLoyalty.Domain.CardContext;
using VallaLio.Solution.SmartLoyalty.Domain.StaffContext.Shared;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext.Rule;
namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    partial class ReportService : DomainService
    {
        private class EqualityReportAlertCustomer : IEqualityComparer<ReportCustomer>
        {
            public bool Equals(ReportCustomer x, ReportCustomer y)
            {
                // Code and series are joined with a colon, so code "AB" and series "1" give
                // "AB:1". Both arguments must be non-null, because reading a property of a null x
                // or y throws. A null code or series concatenates as an empty string, so a null
                // and an empty value compare equal.
                var keyX = x.CustomerUidCode + ":" + x.CustomerUidSerie;
                var keyY = y.CustomerUidCode + ":" + y.CustomerUidSerie;
                // Both the combined key and the branch must match; a matching key at a different
                // branch returns false.
                if (keyX == keyY && x.BranchOfficeId == y.BranchOfficeId) return true;
                return false;
            }

            public int GetHashCode(ReportCustomer obj)
            {
                // This key appends BranchOfficeId straight after the series with no separator,
                // which is not the layout Equals uses. For code "AB", series "1" and branch B it
                // gives "AB:1" followed by B. Two values that Equals accepts still produce the
                // same string and so the same hash. Unequal values that happen to collide only
                // cost an extra Equals call.
                string key = obj.CustomerUidCode + ":" + obj.CustomerUidSerie + obj.BranchOfficeId;
                return key.GetHashCode();
            }
        }
        
    }
}
