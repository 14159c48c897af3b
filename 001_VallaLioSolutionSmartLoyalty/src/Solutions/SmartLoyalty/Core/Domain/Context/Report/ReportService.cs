using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    internal partial class ReportService : DomainService
    {
    }
}
