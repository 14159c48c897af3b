using System;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    public class ManualExchangeEnabled:VallaLio.Seed.NLayer.Domain.EntityAutoInc
    {
        public System.Guid BranchOfficeId { get; set; }
        public virtual BranchOffice BranchOffice { get; set; }        
        public DateTimeOffset CreatedDate { get; set; }        
        /// <summary>
        /// Only the deactivation fields are nullable; ValidToDate and CreatedDate are always set,
        /// even before deactivation.
        /// </summary>
        public DateTimeOffset? DeactivatedDate { get; set; }
        public DateTimeOffset ValidToDate { get; set; }        
        public Guid? DeactivatedUser { get; set; }
        public Guid CreatedUser { get; set; }
    }
}
