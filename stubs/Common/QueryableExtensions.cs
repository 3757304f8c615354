// Stand-in for the external common library's queryable extensions.
using System.Linq.Expressions;

namespace Morabaa.X.Common.Core.Extensions;

public static class QueryableExtensions
{
    /// <summary>
    /// Applies the predicate only when the condition is true.
    /// </summary>
    public static IQueryable<T> ConditionalWhere<T>(this IQueryable<T> queryable, bool condition, Expression<Func<T, bool>> predicate)
        => condition ? queryable.Where(predicate) : queryable;
}
