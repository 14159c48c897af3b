using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using VallaLio.Seed.NLayer.Contracts;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Model;
using VallaLio.Seed.NLayer.Validation.Rules;
using VallaLio.Solution.LoyaltyApplication.Core.Shared;

namespace VallaLio.Solution.LoyaltyApplication.Domain.PointsContext
{
    public abstract class PointsLogBase : EntityAutoInc
    {
        public DateTimeOffset LogDate { get; set; }
        public string Note { get; set; }
        public int Points { get; set; }
        public int PointsTotal { get; set; }
        public int ActionPointsId { get; set; }
        public string EventTypeCode { get; set; }
    }
}
