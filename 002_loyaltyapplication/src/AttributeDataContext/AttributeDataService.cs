using System.Data;
using System.Data.SqlClient;
using VallaLio.Seed.Core;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;
using VallaLio.Solution.LoyaltyApplication.Domain.CustomerContext;
using VallaLio.Solution.LoyaltyApplication.Domain.ExchangeContext;
using VallaLio.Solution.LoyaltyApplication.Domain.FranchiseContext;
using VallaLio.Solution.LoyaltyApplication.Domain.LocationContext;
using VallaLio.Solution.LoyaltyApplication.Domain.OrganizationContext;
using VallaLio.Solution.LoyaltyApplication.Domain.PersonContext;
using VallaLio.Solution.LoyaltyApplication.Domain.PhoneContext;
using VallaLio.Solution.LoyaltyApplication.Domain.ProductContext;
using VallaLio.Solution.LoyaltyApplication.Domain.PromotionContext;
using VallaLio.Solution.LoyaltyApplication.Domain.SaleContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.AttributeDataContext
{
    public class AttributeDataService
    {
        private readonly IDataContext context;

        public AttributeDataService(IDataContext context)
        {
            this.context = context;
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
