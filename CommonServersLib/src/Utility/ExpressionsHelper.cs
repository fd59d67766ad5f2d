/*
 * Builds an expression-tree predicate that is true when a selected value equals any value in a
 * list. It makes one equality test per value and joins them with Or into a balanced tree, so the
 * result remains an expression rather than a compiled delegate.
 */
namespace CommonServersLib.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    public class ExpressionsHelper
    {
        public static Expression<Func<TElement, Boolean>> BuildContainsExpression<TElement, TValue>(
            Expression<Func<TElement, TValue>> valueSelector, IEnumerable<TValue> values)
        {
            if (null == valueSelector) { throw new ArgumentNullException("valueSelector"); }
            if (null == values) { throw new ArgumentNullException("values"); }
            // Reuses the selector's own parameter so that references in its body stay bound in the
            // new lambda.
            ParameterExpression p = valueSelector.Parameters.Single();

            if (!values.Any())
            {
                // An empty list gives a constant-false predicate, since BuildExpressionTree needs
                // at least one item.
                return e => false;
            }

            var equals = values.Select(value =>
                                (Expression)Expression.Equal(valueSelector.Body, Expression.Constant(value, typeof(TValue)))).ToArray();
            Expression body = BuildExpressionTree(equals, 0, equals.Length - 1);
            return Expression.Lambda<Func<TElement, bool>>(body, p);
        }

        /// <summary>
        /// Splits the range in half recursively. For indices 0 to 4 the split is 2, giving 0 to 2
        /// and 3 to 4, so the depth grows with log n rather than n.
        /// </summary>
        internal static Expression BuildExpressionTree(Expression[] expressions, int startIndex, int endIndex)
        {
            if (startIndex == endIndex)
            {   // Only one expression, so return it.
                return expressions[startIndex];
            }
            // More than one expression so divide and conquer.
            int split = (startIndex + endIndex) / 2;
            return Expression.Or(BuildExpressionTree(expressions, startIndex, split), BuildExpressionTree(expressions, split + 1, endIndex));
        }
    }
}
