using System.Linq.Expressions;

namespace BrabeTia.Shares.StaticFunction;

/// <summary>
/// Sorting and paging of a query by text: OrderBy("Prop") or OrderBy("Prop descending"); an empty
/// or unknown property leaves the order as it is. StaticTake runs the query.
/// </summary>
public static class QueryFunction
{
    public static IQueryable<T> OrderBy<T>(this IQueryable<T> query, string ordering)
    {
        var parts = (ordering ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var property = parts.Length == 0 ? null : typeof(T).GetProperty(parts[0]);
        if (property == null)
        {
            return query;
        }
        var row = Expression.Parameter(typeof(T), "e");
        var key = Expression.Lambda(Expression.Property(row, property), row);
        var method = parts.Length > 1 && parts[1] == "descending" ? "OrderByDescending" : "OrderBy";
        return query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method,
            new[] { typeof(T), property.PropertyType }, query.Expression, Expression.Quote(key)));
    }

    public static IQueryable<T> StaticSkip<T>(this IQueryable<T> query, int count) => query.Skip(count);

    public static IEnumerable<T> StaticTake<T>(this IQueryable<T> query, int count) => query.Take(count).ToList();
}
