using System;

namespace VallaLio.Solution.SmartLoyalty.Service.FranchiseContext
{
    /// <summary>
    /// Data to move a branch office to another franchise group
    /// </summary>
    public class MigrateBranchOfficeDto
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Guid FranchiseGroupId { get; set; }
        /// <summary>
        /// Carries both the current and the new franchise group ids, and nothing here checks that
        /// they differ.
        /// </summary>
        public Guid NewFranchiseGroupId { get; set; }
    }
}
