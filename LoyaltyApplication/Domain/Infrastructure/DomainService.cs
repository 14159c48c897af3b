/*
 * Base for domain services, holding the IDataContext given at construction for subclasses and
 * Logg.Trace.
 */
using VallaLio.Seed.NLayer.Data;

namespace VallaLio.Solution.LoyaltyApplication.Domain.Infrastructure
{
    public abstract class DomainService
    {
        protected DomainService(IDataContext context)
        {
            Context = context;
        }

        public IDataContext Context { get; private set; }
    }
}
