using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;
using VallaLio.Solution.LoyaltyApplication.Domain.AttributeDataContext;

namespace VallaLio.Solution.LoyaltyApplication.Domain.PersonContext
{
    public class PersonAttributeData : AttributeData
    {
        public int PersonId { get; set; }
    }
}
