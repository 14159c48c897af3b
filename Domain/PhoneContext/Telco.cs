using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.PhoneContext
{
    /// <summary>
    /// Represents a telephone company.
    /// </summary>
    public class Telco : EntityAutoInc
    {
        /// <summary>
        /// Reached only through Phone.Telco, which the phone adapters leave unset.
        /// </summary>
        public string Name { get; set; }
    }
}
