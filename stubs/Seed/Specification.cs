// Stand-in for the maker's framework (VallaLio.Seed.NLayer.Domain.Specification): composable query filters.
using System;
using System.Linq.Expressions;

namespace VallaLio.Seed.NLayer.Domain.Specification
{
    public abstract class Specification<T>
    {
        public abstract Expression<Func<T, bool>> SatisfiedBy();

        public static Specification<T> operator &(Specification<T> left, Specification<T> right)
        {
            return new AndSpecification<T>(left, right);
        }

        public static Specification<T> operator |(Specification<T> left, Specification<T> right)
        {
            return new OrSpecification<T>(left, right);
        }

        /// <summary>Joins two filters over one parameter, so that the query provider can translate them.</summary>
        protected static Expression<Func<T, bool>> Join(Expression<Func<T, bool>> left, Expression<Func<T, bool>> right,
                                                         Func<Expression, Expression, Expression> join)
        {
            var parameter = left.Parameters[0];
            var rightBody = new ParameterSwap(right.Parameters[0], parameter).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(join(left.Body, rightBody), parameter);
        }

        private sealed class ParameterSwap : ExpressionVisitor
        {
            private readonly ParameterExpression from, to;
            public ParameterSwap(ParameterExpression from, ParameterExpression to) { this.from = from; this.to = to; }
            protected override Expression VisitParameter(ParameterExpression node) { return node == from ? to : node; }
        }
    }

    public class DirectSpecification<T> : Specification<T>
    {
        private readonly Expression<Func<T, bool>> criteria;
        public DirectSpecification(Expression<Func<T, bool>> criteria) { this.criteria = criteria; }
        public override Expression<Func<T, bool>> SatisfiedBy() { return criteria; }
    }

    public class TrueSpecification<T> : Specification<T>
    {
        public override Expression<Func<T, bool>> SatisfiedBy() { return t => true; }
    }

    public class AndSpecification<T> : Specification<T>
    {
        private readonly Specification<T> left, right;
        public AndSpecification(Specification<T> left, Specification<T> right) { this.left = left; this.right = right; }
        public override Expression<Func<T, bool>> SatisfiedBy() { return Join(left.SatisfiedBy(), right.SatisfiedBy(), Expression.AndAlso); }
    }

    public class OrSpecification<T> : Specification<T>
    {
        private readonly Specification<T> left, right;
        public OrSpecification(Specification<T> left, Specification<T> right) { this.left = left; this.right = right; }
        public override Expression<Func<T, bool>> SatisfiedBy() { return Join(left.SatisfiedBy(), right.SatisfiedBy(), Expression.OrElse); }
    }
}
