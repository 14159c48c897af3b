/*
 * Holds a report whose one dimension is a list of dates rather than of entities. Its PointsDue
 * entries pair a DateTime Id1 with an int. The date list and the measure list both start null
 * until they are assigned.
 */
using System;
using System.Collections.Generic;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;

namespace VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report
{
    /// <summary>
    /// Points due by day
    /// </summary>
    public class Report005 : ReportBase
    {
        public ReportDimensions Dimensions { get; } = new ReportDimensions();
        public ReportMeasures Measures { get; } = new ReportMeasures();

        public class ReportDimensions
        {
            public ICollection<DateTime> Date { get; set; }
        }

        public class ReportMeasures
        {
            public ICollection<OneDimension<DateTime, int>> PointsDue { get; set; }
        }
    }
}
