/*
 * Holds a report over branch offices with two measure lists, PointsPerSale and PointsPerExchange.
 * Each entry is keyed by a Guid Id1, the type of BranchOfficeId, and has an int value. It has the
 * shape of Report001 without CountCustomers, and every list starts null until it is assigned.
 */
using System;
using System.Collections.Generic;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;

namespace VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report
{
    /// <summary>
    /// Points earned by sales and points exchanged, by branch office of a franchise group
    /// </summary>
    public class Report003 : ReportBase
    {
        public ReportDimensions Dimensions { get; } = new ReportDimensions();
        public ReportMeasures Measures { get; } = new ReportMeasures();

        public class ReportDimensions
        {
            public ICollection<BranchOffice> BranchOffice { get; set; }
        }

        public class ReportMeasures
        {
            public ICollection<OneDimension<Guid, int>> PointsPerSale { get; set; }
            public ICollection<OneDimension<Guid, int>> PointsPerExchange { get; set; }
        }
    }
}
