/*
 * Keeps the IDataContext passed to its constructor in a read-only field; no other members are
 * defined.
 */
using VallaLio.Seed.NLayer.Data;

namespace VallaLio.Solution.LoyaltyApplication.Domain.AttributeValueContext
{
    internal class AttributeValueService
    {
        private readonly IDataContext context;

        public AttributeValueService(IDataContext context)
        {
            this.context = context;
        }
    }
}
