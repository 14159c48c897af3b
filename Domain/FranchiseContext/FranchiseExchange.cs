/*
 * Records a franchise redeeming an ExchangeOptionFranchise at ExchangeDate. It holds both the id
 * and the object reference for the franchise and for the option.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext
{
    public class FranchiseExchange : EntityAutoInc
    {
        public int FranchiseId { get; set; }
        public virtual Franchise Franchise { get; set; }
        public int ExchangeOptionFranchiseId { get; set; }
        public virtual ExchangeOptionFranchise Exchange { get; set; }
        /// <summary>
        /// Not nullable, so every record carries a date.
        /// </summary>
        public DateTimeOffset ExchangeDate { get; set; }
    }
}
