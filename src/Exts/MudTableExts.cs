/*
 * Page sorts a query by the property that SortLabel names and cuts out one page; both entry points
 * add the unpaged total count, synchronously or, for EF queries, asynchronously.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using MudBlazor;

namespace BrabeTia.Exts;

/// <summary>
/// Turns a query into one page of a MudTable: counts it, sorts it by the table's SortLabel when
/// that names a property of T, and takes the table's page.
/// </summary>
public static class MudTableExts
{
    public static TableData<T> ToMudTableData<T>(this IQueryable<T> query, TableState state)
    {
        var page = Page(query, state);
        return new TableData<T> { TotalItems = query.Count(), Items = page.ToList() };
    }

    public static async Task<TableData<T>> ToMudTableDataAsync<T>(this IQueryable<T> query, TableState state)
    {
        // EF's async operators throw on other providers, such as LINQ over a list, so those take
        // the synchronous path.
        if (query.Provider is not IAsyncQueryProvider)
        {
            return query.ToMudTableData(state);
        }
        var total = await query.CountAsync();
        var items = await Page(query, state).ToListAsync();
        return new TableData<T> { TotalItems = total, Items = items };
    }

    static IQueryable<T> Page<T>(IQueryable<T> query, TableState state)
    {
        // An empty or unknown label, or SortDirection.None, leaves the order as it is.
        var property = string.IsNullOrEmpty(state.SortLabel) ? null : typeof(T).GetProperty(state.SortLabel);
        if (property != null && state.SortDirection != SortDirection.None)
        {
            var row = Expression.Parameter(typeof(T), "e");
            var key = Expression.Lambda(Expression.Property(row, property), row);
            var method = state.SortDirection == SortDirection.Descending ? "OrderByDescending" : "OrderBy";
            // Calls Queryable.OrderBy or OrderByDescending with the property's own type as the key
            // type, which matches Queryable's generic signature for keys of any type.
            query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method,
                new[] { typeof(T), property.PropertyType }, query.Expression, Expression.Quote(key)));
        }
        // Page is zero-based: page 2 with a size of 10 skips 20 rows and takes rows 21 to 30.
        return query.Skip(state.Page * state.PageSize).Take(state.PageSize);
    }
}
