using System.Diagnostics.CodeAnalysis;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;

namespace VallaLio.Solution.LoyaltyApplication.Domain.AttributeDataContext
{
    public abstract class AttributeData : EntityAutoInc
    {
        public string AttributeCode { get; set; }
        public string Value { get; set; }
    }
}
