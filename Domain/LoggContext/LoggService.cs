/*
 * Creates, saves, fetches and pages operation log entries through one data context. NewLogg turns
 * a LoggAddDto into an OperationLogg whose OperationDetail holds an XML document of header fields
 * and data pairs, and adds it to the view without saving. AddLogg wraps NewLogg and applies the
 * changes. QueryLogg maps sort field names to order expressions and a filter name to a
 * specification, then pages the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Solution.SmartLoyalty.Service.LoggContext;
using System.Xml.Linq;

namespace VallaLio.Solution.SmartLoyalty.Domain.LoggContext
{
    internal class LoggService
    {
        /// <summary>
        /// Shared with callers such as Logg.Trace, so entries added here are saved by whoever
        /// applies this context's changes.
        /// </summary>
        private readonly IDataContext context;

        public LoggService(IDataContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Expose a ORM entity type
        /// </summary>
        public IDataView<OperationLogg, int> ViewLogg { get { return context.GetView<OperationLogg, int>(); } }

        /// <summary>
        /// Add a new logg with the specify information
        /// </summary>
        /// <param name="loggInfo"></param>
        public OperationLogg AddLogg(LoggAddDto loggInfo)
        {
            OperationLogg result = NewLogg(loggInfo);

            // Without this step the entry would only sit in the view, as NewLogg does not save.
            context.ApplyChanges(false);

            return result;
        }

        /// <summary>
        /// Singleton instance logg by id
        /// </summary>
        /// <param name="loggId"></param>
        /// <returns></returns>
        public OperationLogg GetLogg(int loggId)
        {
            // Returns null when no entry has this id.
            return ViewLogg.Query(l => l.Id.Equals(loggId)).FirstOrDefault();
        }

        /// <summary>
        /// Query a logg result
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sortInfo"></param>
        /// <param name="filterInfo"></param>
        /// <returns></returns>
        public IEnumerable<OperationLogg> QueryLogg(int pageIndex, int pageSize,
                                                        IEnumerable<SortInfo> sortInfo, FilterInfo filterInfo = null)
        {
            List<IOrderByExpression<OperationLogg>> orderByClauses = new List<IOrderByExpression<OperationLogg>>();

            // Field names are matched case-insensitively and added in the given order. Unknown
            // names are skipped, and sortInfo must not be null.
            foreach (var sort in sortInfo)
            {
                if (sort.Field.Equals("Id", StringComparison.InvariantCultureIgnoreCase))
                    orderByClauses.Add(new OrderByExpression<OperationLogg, int>(l => l.Id, sort.Direction));
                if (sort.Field.Equals("OperationDate", StringComparison.InvariantCultureIgnoreCase))
                    orderByClauses.Add(new OrderByExpression<OperationLogg, DateTimeOffset>(l => l.OperationDate, sort.Direction));
                if (sort.Field.Equals("OperationCode", StringComparison.InvariantCultureIgnoreCase))
                    orderByClauses.Add(new OrderByExpression<OperationLogg, string>(l => l.OperationCode, sort.Direction));
            }

            return ViewLogg.Query(pageIndex, pageSize, orderByClauses.ToArray(),
                                   GetLoggSpecification(filterInfo));
        }

        /// <summary>
        /// Create a new logg without persist
        /// </summary>
        /// <param name="loggInfo"></param>
        /// <returns></returns>
        public OperationLogg NewLogg(LoggAddDto loggInfo)
        {
            // Read once so the XML header and the entity carry the same timestamp.
            var now = DateTimeOffset.Now;

            XElement header = new XElement("Header",
                    new XElement("OperationCode",
                        new XAttribute("value", loggInfo.OperationCode)),
                    new XElement("OperationDate",
                        new XAttribute("value", now)));

            // The UserId element appears only when a user is given, and Logg.Trace never passes
            // one.
            if (loggInfo.UserId != null)
                header.Add(new XElement("UserId",
                                new XAttribute("value", loggInfo.UserId)));


            XElement content = new XElement("DataContent");

            if (loggInfo.Data != null)
                foreach (var item in loggInfo.Data)
                {
                    // Null values are skipped because XAttribute rejects a null value. A null Data
                    // dictionary yields an empty DataContent element.
                    if (item.Value != null)
                        content.Add(new XElement("Data",
                                       new XAttribute("key", item.Key),
                                       new XAttribute("value", item.Value)));
                }

            // For code "X" and data {a:"1", b:null}, Root holds a Header with OperationCode and
            // OperationDate, and a DataContent with one Data element for a. The note becomes an
            // XML comment placed before Root.
            XDocument xmlDoc = new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    new XComment(loggInfo.OperationNote),
                    new XElement("Root",
                        header,
                        content
                    ));

            // XDocument.ToString leaves out the XML declaration, so OperationDetail starts at the
            // comment.
            var result = new OperationLogg()
            {
                OperationDate = now,
                OperationDetail = xmlDoc.ToString(),
                OperationCode = loggInfo.OperationCode,
                UserId = loggInfo.UserId
            };

            // Added to the view only; saving is left to AddLogg or to the owner of the context.
            ViewLogg.Add(result);

            return result;
        }

        private static Specification<OperationLogg> GetLoggSpecification(FilterInfo filterInfo)
        {
            // Starts from an always-true specification, so a null or unrecognised filter returns
            // every entry.
            Specification<OperationLogg> spec = new TrueSpecification<OperationLogg>();
            if (null != filterInfo)
            {
                if (filterInfo.Spec.Equals("OperationCode", StringComparison.InvariantCultureIgnoreCase))
                    spec &= new DirectSpecification<OperationLogg>(l => l.OperationCode == filterInfo.Value);
                if (filterInfo.Spec.Equals("UserId", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Parsed before the expression is built so the lambda compares against a Guid.
                    // A malformed value makes Guid.Parse throw FormatException.
                    Guid userId = Guid.Parse(filterInfo.Value);
                    spec &= new DirectSpecification<OperationLogg>(l => l.UserId == userId);
                }
            }

            return spec;
        }
    }
}
