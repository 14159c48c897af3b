/*
 * Records operation log entries by turning an operation's code, timestamp, optional user and
 * key/value data into an XML document, stored as text on an OperationLogg entity. NewLogg builds
 * the entity and adds it to the view, and AddLogg calls it and then applies the context's changes.
 * GetLogg and QueryLogg read back through the same ViewLogg property; QueryLogg pages with the
 * specification from GetLoggSpecification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Solution.LoyaltyApplication.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Solution.LoyaltyApplication.Domain.LoggContext;
using System.Xml.Linq;
using VallaLio.Solution.LoyaltyApplication.Service.LoggContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.LoggContext
{
    class LoggService
    {
        /// <summary>
        /// Shared by every member: all reads and writes go through views it supplies.
        /// </summary>
        private readonly IDataContext context;

        public LoggService(IDataContext context)
        {
            this.context = context;
        }

        public IDataView<OperationLogg, int> ViewLogg
        {
            get { return context.GetView<OperationLogg, int>(); }
        }

        public OperationLogg AddLogg(LoggAddDto loggInfo)
        {
            var newLogg = this.NewLogg(loggInfo);

            // Saves only after NewLogg has added the entity to the view.
            this.context.ApplyChanges(false);

            return newLogg;
        }

        public OperationLogg GetLogg(int loggId)
        {
            // Returns null when no entry has that id.
            return this.ViewLogg.Query().Where(l => l.Id.Equals(loggId)).FirstOrDefault();
        }

        public IEnumerable<OperationLogg> QueryLogg(int pageIndex, int pageSize, IEnumerable<SortInfo> sortInfo, FilterInfo filterInfo = null)
        {
            var orders = new List<IOrderByExpression<OperationLogg>>();

            foreach (SortInfo sortItem in sortInfo)
            {
            }

            return this.ViewLogg.Query(pageIndex, pageSize, orders.ToArray(), GetLoggSpecification(filterInfo));
        } 

        public OperationLogg NewLogg(LoggAddDto loggInfo)
        {
            // Taken once so the XML header and the entity's OperationDate carry the same instant.
            DateTimeOffset operationDate = DateTimeOffset.Now;

            var header = new XElement("Header",
                                new XElement("OperationCode", new XAttribute("value", loggInfo.OperationCode)),
                                new XElement("OperationDate", new XAttribute("value", operationDate)));

            // The UserId element appears only when a user was supplied.
            if (loggInfo.UserId != null){ header.Add(
                new XElement("UserId", new XAttribute("value", loggInfo.UserId))
                );
            }

            var xmlData = new XElement("DataContent");
            if (loggInfo.Data != null)
            {
                foreach (var item in loggInfo.Data)
                {
                    // Null values are skipped because XAttribute rejects a null value. For
                    // example, data {a: 1, b: null} yields a single Data element, for a.
                    if (item.Value != null)
                    {
                        xmlData.Add(new XElement("Data",
                                       new XAttribute("key", item.Key),
                                       new XAttribute("value", item.Value)));
                    }
                }
            }


            var xmlDoc = new XDocument(
                                        new XDeclaration("1.0", "utf-8", "yes"),
                                        new XComment(loggInfo.OperationNote),
                                        new XElement("Root", header, xmlData));

            var operationLogg = new OperationLogg()
            {
                OperationDate = operationDate,
                OperationDetail = xmlDoc.ToString(),
                OperationCode = loggInfo.OperationCode,
                UserId = loggInfo.UserId
            };
            // Only adds the entry to the view. Callers other than AddLogg must apply the context's
            // changes themselves for the entry to be saved.
            this.ViewLogg.Add(operationLogg);

            return operationLogg;
        }

        private static Specification<OperationLogg> GetLoggSpecification(FilterInfo filterInfo)
        {
            return new TrueSpecification<OperationLogg>();
        }

    }
}
