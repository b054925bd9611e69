using System.Security.Claims;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Core;

/// <summary>
/// The signed-in back-office user, read afresh as a detached copy the pages may edit; null when
/// nobody is signed in.
/// </summary>
public class UserService
{
    readonly AuthenticationStateProvider _authenticationStateProvider;
    readonly IDbContextFactory<BrabeTiaContext> _dbContextFactory;

    public UserService(AuthenticationStateProvider authenticationStateProvider, IDbContextFactory<BrabeTiaContext> dbContextFactory)
    {
        _authenticationStateProvider = authenticationStateProvider;
        _dbContextFactory = dbContextFactory;
    }

    // The circuit's authentication state is already at hand, so the synchronous form does not
    // block on pending work.
    public UserInfo getCurrentUser() => Find(_authenticationStateProvider.GetAuthenticationStateAsync().GetAwaiter().GetResult().User);

    public async Task<UserInfo> getCurrentUserAsync() => Find((await _authenticationStateProvider.GetAuthenticationStateAsync()).User);

    UserInfo Find(ClaimsPrincipal principal)
    {
        if (!int.TryParse(principal.FindFirstValue(ClaimTypes.NameIdentifier), out var id))
        {
            return null;
        }
        using var context = _dbContextFactory.CreateDbContext();
        // The photo is kept on UserData; the pages read it as UserIconPath.
        var row = context.Users.AsNoTracking().Where(e => e.Id == id)
            .Select(e => new { User = e, Icon = context.UserData.Where(d => d.UserId == e.UserInfoId).Select(d => d.UserIconFileName).FirstOrDefault() })
            .FirstOrDefault();
        if (row != null)
        {
            row.User.UserIconPath = row.Icon;
        }
        return row?.User;
    }
}
