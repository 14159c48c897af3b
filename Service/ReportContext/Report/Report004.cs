/*
 * Holds a report over branch offices with three count lists, one for each level. Each entry pairs
 * a Guid Id1, the type of BranchOfficeId, with an int. Dimensions and Measures exist from
 * construction, but their lists start null. The InputData and ResultData pair lists inherited from
 * ReportBase start empty rather than null.
 */
using System;
using System.Collections.Generic;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;

namespace VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report
{
    /// <summary>
    /// Pending card holders by branch office, by how long they have been pending
    /// </summary>
    public class Report004 : ReportBase
    {
        public ReportDimensions Dimensions { get; } = new ReportDimensions();
        public ReportMeasures Measures { get; } = new ReportMeasures();

        public class ReportDimensions
        {
            public ICollection<BranchOffice> BranchOffice { get; set; }
        }

        public class ReportMeasures
        {
            public ICollection<OneDimension<Guid, int>> CountLevel1Pendings { get; set; }
            public ICollection<OneDimension<Guid, int>> CountLevel2Pendings { get; set; }
            public ICollection<OneDimension<Guid, int>> CountLevel3Pendings { get; set; }
        }
    }
}
