// Stand-in for the Z.EntityFramework.Plus batch operations used by the back office:
// query.Update(e => new T { ... }) and query.Delete(), handed on to EF Core's
// ExecuteUpdate / ExecuteDelete. Both run at once (no SaveChanges needed) and join
// the context's open transaction, if any.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace Z.EntityFramework.Plus;

public static class BatchExtensions
{
    // UpdateSettersBuilder<T>.SetProperty<TProperty>(Expression<Func<T, TProperty>>, TProperty)
    private static MethodInfo ValueSetter<T>() =>
        typeof(UpdateSettersBuilder<T>).GetMethods().Single(m =>
            m.Name == nameof(UpdateSettersBuilder<T>.SetProperty) &&
            m.IsGenericMethodDefinition &&
            m.GetParameters() is { Length: 2 } p && p[1].ParameterType.IsGenericParameter);

    /// <summary>
    /// Updates every row matched by <paramref name="query"/> with the members assigned in
    /// <paramref name="updateFactory"/> (<c>e => new T { A = x, B = y }</c>). Returns the row count.
    /// </summary>
    public static int Update<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory) where T : class
    {
        IReadOnlyList<MemberBinding> bindings = updateFactory.Body switch
        {
            MemberInitExpression init => init.Bindings,
            NewExpression { Arguments.Count: 0 } => Array.Empty<MemberBinding>(),
            _ => throw new NotSupportedException("Update expects e => new T { Member = value, ... }."),
        };
        if (bindings.Count == 0)
            return 0;

        var setters = new List<(MethodInfo Method, object[] Args)>();
        foreach (var binding in bindings)
        {
            if (binding is not MemberAssignment assign)
                throw new NotSupportedException($"Update supports only plain assignments ('{binding.Member.Name}').");

            var target = Expression.Parameter(typeof(T), "e");
            var member = Expression.MakeMemberAccess(target, assign.Member);
            var memberType = member.Type;
            var property = Expression.Lambda(typeof(Func<,>).MakeGenericType(typeof(T), memberType), member, target);

            // The callers assign captured locals and constants only: evaluate each value here and
            // send it as a parameter.
            var value = Expression.Lambda<Func<object>>(Expression.Convert(assign.Expression, typeof(object))).Compile()();
            setters.Add((ValueSetter<T>().MakeGenericMethod(memberType), new[] { property, value }));
        }

        return query.ExecuteUpdate(builder =>
        {
            foreach (var (method, args) in setters)
                method.Invoke(builder, BindingFlags.DoNotWrapExceptions, null, args, null);
        });
    }

    /// <summary>Deletes every row matched by <paramref name="query"/>. Returns the row count.</summary>
    public static int Delete<T>(this IQueryable<T> query) where T : class
    {
        return query.ExecuteDelete();
    }
}
