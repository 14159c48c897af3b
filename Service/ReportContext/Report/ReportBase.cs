using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report
{
    /// <summary>
    /// What every report carries: the filters it was asked with and its totals, as attribute code and value
    /// </summary>
    public abstract class ReportBase
    {
        /// <summary>
        /// Get-only and created empty, so callers add pairs to them rather than replace them.
        /// </summary>
        public ICollection<KeyValuePair<string, string>> InputData { get; } = new List<KeyValuePair<string, string>>();
        public ICollection<KeyValuePair<string, string>> ResultData { get; } = new List<KeyValuePair<string, string>>();
    }
}
