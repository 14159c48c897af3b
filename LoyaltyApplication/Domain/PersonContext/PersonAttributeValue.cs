/*
 * Attribute value tied to a person by PersonId; its other fields come from AttributeValue.
 */
using VallaLio.Seed.Core.Shared;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.LoyaltyApplication.Domain.AttributeValueContext;
using System;

namespace VallaLio.Solution.LoyaltyApplication.Domain.PersonContext
{
    public class PersonAttributeValue : AttributeValue
    {
        public Guid PersonId { get; set; }
    }
}
