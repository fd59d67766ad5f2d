using System;
using System.Linq;
using System.Linq.Expressions;

namespace ServerLogic.Utility
{
    /// <summary>
    /// Joins two predicates into one that LINQ to Entities can translate. A null operand is
    /// skipped, so a predicate can be built up from null.
    /// </summary>
    public static class ExpressionUtility
    {
        /// <summary>
        /// first || second
        /// </summary>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            return Compose(first, second, Expression.OrElse);
        }

        /// <summary>
        /// first &amp;&amp; second
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            return Compose(first, second, Expression.AndAlso);
        }

        /// <summary>
        /// The second body is rebound to the first predicate's parameter, because EF refuses a
        /// lambda whose body refers to a parameter it does not declare.
        /// </summary>
        private static Expression<Func<T, bool>> Compose<T>(Expression<Func<T, bool>> first, Expression<Func<T, bool>> second, Func<Expression, Expression, BinaryExpression> merge)
        {
            if (first == null)
                return second;
            if (second == null)
                return first;
            var map = first.Parameters.Select((f, i) => new { f, s = second.Parameters[i] }).ToDictionary(p => p.s, p => p.f);
            Expression secondBody = ParameterRebinder.ReplaceParameters(map, second.Body);
            return Expression.Lambda<Func<T, bool>>(merge(first.Body, secondBody), first.Parameters);
        }
    }
}
