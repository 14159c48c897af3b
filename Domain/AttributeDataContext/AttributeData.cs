/*
 * Abstract base pairing an AttributeCode with a string Value; each subclass adds the id of the
 * record that owns the pair.
 */
using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.AttributeDataContext
{
    public abstract class AttributeData : EntityAutoInc
    {
        public string AttributeCode { get; set; }
        public string Value { get; set; }
    }
}
