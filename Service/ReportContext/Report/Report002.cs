/*
 * Holds a report with two dimensions, branch offices and exchange options. Each CountExchanges
 * entry pairs a Guid Id1, the type of BranchOfficeId, and an int Id2, the type of
 * ExchangeOptionId, with an int count. The containers exist from construction, but their lists
 * start null.
 */
using System;
using System.Collections.Generic;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;

namespace VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report
{
    /// <summary>
    /// Exchanges by branch office and exchange option
    /// </summary>
    public class Report002 : ReportBase
    {
        public ReportDimensions Dimensions { get; } = new ReportDimensions();
        public ReportMeasures Measures { get; } = new ReportMeasures();

        public class ReportDimensions
        {
            public ICollection<BranchOffice> BranchOffice { get; set; }
            public ICollection<ExchangeOption> Exchange { get; set; }
        }

        public class ReportMeasures
        {
            public ICollection<TwoDimension<Guid, int, int>> CountExchanges { get; set; }
        }
    }
}
