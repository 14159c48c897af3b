/*
 * Extension method letting any DomainService record an operation log entry through a LoggService
 * built on that service's own context. The entry takes the operation's code and description,
 * optional key-value data, and a null user id.
 */
using System.Collections.Generic;
using VallaLio.Seed.CodeTable;
using VallaLio.Solution.LoyaltyApplication.Domain.LoggContext;
using VallaLio.Solution.LoyaltyApplication.Service.LoggContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.Infrastructure
{
    internal static class Logg
    {
        public static OperationLogg Trace(this DomainService svc, CodeItem operation, IDictionary<string, string> data = null)
        {
            var loggService = new LoggService(svc.Context);
            return loggService.NewLogg(new LoggAddDto()
                            {
                                OperationCode = operation.Code,
                                OperationNote = operation.Description,
                                UserId = null,
                                Data = data,
                            }
                            );
        }
    }
}
