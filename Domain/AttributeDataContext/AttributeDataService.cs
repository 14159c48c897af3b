/*
 * Keeps the IDataContext given at construction and also hands it to a private static holder. The
 * holder's copy is shared by every instance and always reflects the most recently constructed
 * service.
 */
using System.Data;
using System.Data.SqlClient;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Domain.PersonContext;
using VallaLio.Solution.SmartLoyalty.Domain.PhoneContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Domain.PromotionContext;
using VallaLio.Solution.SmartLoyalty.Domain.SaleContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.AttributeDataContext
{
    public class AttributeDataService
    {
        private readonly IDataContext context;

        public AttributeDataService(IDataContext context)
        {
            this.context = context;
            // Runs on every construction, so each new service replaces the context that DataView
            // holds for all instances, not just this one.
            DataView.SetContext(context);
        }

        private static class DataView
        {
            private static IDataContext context;
            public static void SetContext(IDataContext ctx)
            {
                context = ctx;
            }
        }
    }
}
