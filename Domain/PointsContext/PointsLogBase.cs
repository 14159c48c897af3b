/*
 * Abstract log entry for a points event: a date, a note, an event type code, the Points value and
 * a PointsTotal, plus an ActionPointsId.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.PointsContext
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
