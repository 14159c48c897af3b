/*
 * Checks that an operation traced through a domain service is saved with its description and data,
 * and that LoggService reads it back, adds further entries, and pages, sorts and filters them.
 * Each step opens its own context from the shared Database, so the reading step sees only what the
 * writing step saved. The Id captured in the first block links the two steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.CodeTable;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.LoggContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class LoggTests
    {
        private readonly Database database;

        public LoggTests(Database database)
        {
            this.database = database;
        }

        /// <summary>
        /// A subclass that adds nothing and only passes the context to the base, so the test has an
        /// instance on which to call Trace.
        /// </summary>
        private class AnyDomainService : DomainService
        {
            public AnyDomainService(IDataContext context) : base(context) { }
        }

        [Fact]
        public void TracedOperationIsStoredWithItsDataAndQueriedBack()
        {
            int id;
            using (var context = database.NewContext())
            {
                var operation = new CodeItem { Code = "NewBranchOffice", Name = "Alta de sucursal", Description = "Se dio de alta una sucursal" };
                // The null-valued "Skipped" entry is asserted absent from the stored detail, while
                // "Code" comes back as a Data element.
                var logg = new AnyDomainService(context).Trace(operation, new Dictionary<string, string> { { "Code", "BO-7" }, { "Skipped", null } });
                context.ApplyChanges(false);
                // The Id is read only after ApplyChanges has saved the entry.
                id = logg.Id;
            }
            using (var context = database.NewContext())
            {
                var service = new LoggService(context);
                var stored = service.GetLogg(id);
                Assert.Equal("NewBranchOffice", stored.OperationCode);
                // Trace was given no user, so the stored row has a null UserId.
                Assert.Null(stored.UserId);
                Assert.Contains("<!--Se dio de alta una sucursal-->", stored.OperationDetail);
                Assert.Contains("<Data key=\"Code\" value=\"BO-7\" />", stored.OperationDetail);
                Assert.DoesNotContain("Skipped", stored.OperationDetail);

                var userId = Guid.NewGuid();
                var close = service.AddLogg(new Service.LoggContext.LoggAddDto { OperationCode = "CashClose", OperationNote = "n", UserId = userId });
                var last = service.AddLogg(new Service.LoggContext.LoggAddDto { OperationCode = "CashOpen", OperationNote = "n", UserId = userId });
                // The query has no filter, so it counts the whole table: the traced entry plus the
                // two just added. With three rows, page 2 of size 1 holds exactly one.
                Assert.Equal(3, service.QueryLogg(1, 10, new SortInfo[0]).Count());
                Assert.Single(service.QueryLogg(2, 1, new SortInfo[0]));

                var newestFirst = service.QueryLogg(1, 10, new[] { new SortInfo { Field = "OperationDate", Direction = OrderDirection.Descending } });
                // Descending OperationDate returns the entries newest first, the reverse of the
                // order they were written.
                Assert.Equal(new[] { last.Id, close.Id, id }, newestFirst.Select(l => l.Id));
                Assert.Equal(new[] { "CashClose" }, service.QueryLogg(1, 10, new SortInfo[0], new FilterInfo { Spec = "OperationCode", Value = "CashClose" }).Select(l => l.OperationCode));
                // The Guid is passed as text and matches the two added entries but not the traced
                // one, whose UserId is null.
                Assert.Equal(2, service.QueryLogg(1, 10, new SortInfo[0], new FilterInfo { Spec = "UserId", Value = userId.ToString() }).Count());
            }
        }
    }
}
