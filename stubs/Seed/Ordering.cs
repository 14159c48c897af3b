// Stand-in for the maker's framework (VallaLio.Seed.NLayer.Data.Ordering): order clauses of a paged query.
using System;
using System.Linq;
using System.Linq.Expressions;

namespace VallaLio.Seed.NLayer.Data.Ordering
{
    public interface IOrderByExpression<T>
    {
        IOrderedQueryable<T> ApplyOrderBy(IQueryable<T> query);
        IOrderedQueryable<T> ApplyThenBy(IOrderedQueryable<T> query);
    }

    public class OrderByExpression<T, TKey> : IOrderByExpression<T>
    {
        private readonly Expression<Func<T, TKey>> key;
        private readonly OrderDirection direction;

        public OrderByExpression(Expression<Func<T, TKey>> key, OrderDirection direction = OrderDirection.Ascending)
        {
            this.key = key;
            this.direction = direction;
        }

        public IOrderedQueryable<T> ApplyOrderBy(IQueryable<T> query)
        {
            return direction == OrderDirection.Ascending ? query.OrderBy(key) : query.OrderByDescending(key);
        }

        public IOrderedQueryable<T> ApplyThenBy(IOrderedQueryable<T> query)
        {
            return direction == OrderDirection.Ascending ? query.ThenBy(key) : query.ThenByDescending(key);
        }
    }
}
