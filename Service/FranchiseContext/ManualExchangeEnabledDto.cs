using System;

namespace VallaLio.Solution.SmartLoyalty.Service.FranchiseContext
{
    /// <summary>
    /// Data of a window in which a branch office may exchange points by hand
    /// </summary>
    public class ManualExchangeEnabledDto
    {
        public Guid BranchOfficeId { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public Guid CreatedUser { get; set; }
        public DateTimeOffset? DeactivatedDate { get; set; }
        public Guid? DeactivatedUser { get; set; }
        /// <summary>
        /// There is no id of its own, and ValidToDate is required while the deactivation fields are
        /// nullable.
        /// </summary>
        public DateTimeOffset ValidToDate { get; set; }
    }
}
