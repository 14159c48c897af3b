// Stand-in for the maker's framework (VallaLio.Seed.NLayer.Domain): a view over one entity set.
using System;
using System.Linq;
using System.Linq.Expressions;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain.Specification;

namespace VallaLio.Seed.NLayer.Domain
{
    public interface IDataView<T, TKey> where T : class
    {
        void Add(T entity);
        void Modify(T entity);
        void Remove(T entity);
        void Remove(TKey id);
        T Get(TKey id);
        IQueryable<T> GetAll();
        T GetFirst(Expression<Func<T, bool>> filter);
        T GetFirst(Specification<T> specification);
        IQueryable<T> Query(Expression<Func<T, bool>> filter);
        IQueryable<T> Query(Specification<T> specification);
        /// <summary>Page of the query; pageIndex starts at 1.</summary>
        IQueryable<T> Query(int pageIndex, int pageSize, IOrderByExpression<T>[] orderBy, Expression<Func<T, bool>> filter);
        IQueryable<T> Query(int pageIndex, int pageSize, IOrderByExpression<T>[] orderBy, Specification<T> specification);
        int Count(Expression<Func<T, bool>> filter);
        int Count(Specification<T> specification);
        bool Exists(Expression<Func<T, bool>> filter);
        void Reload(ref T entity, bool overwriteChanges);
    }
}
