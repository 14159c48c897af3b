/*
 * Abstract base for entities that pair an attribute code with a string value; the protected
 * constructor lets only derived types create instances.
 */
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.LoyaltyApplication.Domain.AttributeValueContext
{
    public abstract class AttributeValue : EntityAutoInc
    {
        public string AttributeCode
        {
            get;
            set;
        }
        public string Value
        {
            get;
            set;
        }

        protected AttributeValue() { }
    }
}
