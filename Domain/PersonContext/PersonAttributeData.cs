/*
 * Attribute code and value attached to a person, identified only by PersonId.
 */
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.AttributeDataContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.PersonContext
{
    public class PersonAttributeData : AttributeData
    {
        public int PersonId { get; set; }
    }
}
