/*
 * Abstract base entity holding an attribute code and string value, extended by concrete attribute
 * entity types.
 */
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.AttributeValueContext
{
    /// <summary>
    /// Represents an attribute value.
    /// </summary>
    public abstract class AttributeValue : EntityAutoInc
    {
        public string AttributeCode { get; set; }
        public string Value { get; set; }
    }
}
