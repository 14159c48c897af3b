/*
 * Builds an operation log entry from a code-table item, using its code and description as the
 * entry's code and note, with no user.
 */
using System.Collections.Generic;
using VallaLio.Solution.SmartLoyalty.Domain.LoggContext;
using VallaLio.Solution.SmartLoyalty.Service.LoggContext;
using VallaLio.Seed.CodeTable;

namespace VallaLio.Solution.SmartLoyalty.Domain.Infrastructure
{
    internal static class Logg
    {

        public static OperationLogg Trace(this DomainService svc, CodeItem operation, IDictionary<string, string> data = null)
        {

            LoggService logg = new LoggService(svc.Context);

            // NewLogg adds the entry without saving it, so it persists only when svc.Context next
            // applies its changes.
            return logg.NewLogg(new LoggAddDto()
            {
                OperationCode = operation.Code,
                OperationNote = operation.Description,
                UserId = null,
                Data = data
            });
        }
    }
}
