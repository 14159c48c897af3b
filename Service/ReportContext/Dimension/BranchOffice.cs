using System;

namespace VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension
{
    /// <summary>
    /// Branch office dimension of a report, with its franchise group
    /// </summary>
    public class BranchOffice
    {
        public Guid BranchOfficeId { get; set; }
        public string BranchOfficeCode { get; set; }
        public string BranchOfficeName { get; set; }
        /// <summary>
        /// The franchise group is flattened into each entry, so one group repeats across its branch
        /// offices.
        /// </summary>
        public Guid FranchiseGroupId { get; set; }
        public string FranchiseGroupCode { get; set; }
        public string FranchiseGroupName { get; set; }
    }
}
