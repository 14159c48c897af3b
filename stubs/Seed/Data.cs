// Stand-in for the maker's framework (VallaLio.Seed.NLayer.Data): the data context and the query arguments.
using System.Collections.Generic;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Seed.NLayer.Data
{
    public interface ISql
    {
        /// <summary>Runs the SQL of <typeparamref name="TQuery"/> (its static Sql property) with {0}-style arguments.</summary>
        IEnumerable<TResult> ExecuteQuery<TResult, TQuery>(params object[] args);
    }

    public interface IDataContext : ISql
    {
        IDataView<T, TKey> GetView<T, TKey>() where T : class;
        void ApplyChanges();
        void ApplyChanges(bool acceptAllChanges);
        IEnumerable<T> ExecuteQuery<T>(string sql, params object[] args);
        void ExecuteCommand<TQuery>(params object[] args);
    }

    public enum OrderDirection
    {
        Ascending,
        Descending
    }

    public class SortInfo
    {
        public string Field { get; set; }
        public OrderDirection Direction { get; set; }
    }

    public class FilterInfo
    {
        public string Spec { get; set; }
        public string Value { get; set; }
    }
}
