/*
 * Backs an admin-only user list page, feeding a server-paged table with users of UserType 0,
 * newest first, filtered by the search text. The "admin" account is hidden from every other
 * logged-in user. Searching stores the text and reloads the table, and toggling a row flips that
 * user's CanLogin in the database, then reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Core;
using BrabeTia.Shares;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Serilog;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Admin.Users;

[Route("/users")]
[Layout(typeof(MainLayout))]
[Authorize(Roles = "Admin")]
public partial class UserList : BaseComponent
{
    MudTable<UserInfo> table;
    string searchString;

    List<BreadcrumbItem> items { get; set; } = new List<BreadcrumbItem>();
    protected override void OnInitialized()
    {
        items.AddRange(_commonService.GetBreadcrumbItem(51));
        base.OnInitialized();
    }

    async Task<TableData<UserInfo>> ServerReload(TableState state, CancellationToken token)
    {
        // The query is read-only, so change tracking is turned off.
        var data = _context.Users.Where(a => a.UserType == 0).OrderByDescending(a => a.CreatedTime).AsQueryable().AsNoTracking();
        if (!string.IsNullOrEmpty(searchString))
        {
            data = data.Where(e => e.EmpName.Contains(searchString)).AsQueryable();
        }
        if (_userService.getCurrentUser().UserName != "admin")
        {
            data = data.Where(e => e.UserName != "admin").AsQueryable();
        }


        await Task.Run(() =>
        {

        });
        return await data.ToMudTableDataAsync(state);
    }
    void AddUser()
    {
        _navigation.NavigateTo("/users/data/" + Guid.NewGuid().ToString());
    }

    void OnSearch(string text)
    {
        // This must be set before the reload, because ServerReload reads searchString when it
        // builds the filter.
        searchString = text;
        table.ReloadServerData();
    }
    public async Task swChange(UserInfo data)
    {
        try {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                // A batch update through Z.EntityFramework.Plus writes the negation of the row's
                // displayed CanLogin, using its own context. For example, a displayed true stores
                // false.
                context.Users.Where(e => e.Id == data.Id)
                    .Update(e => new UserInfo { CanLogin = !data.CanLogin });
                context.SaveChanges();

                // Reloading makes the switch show the stored value.
                await table.ReloadServerData();
            }
        }
        catch (Exception e) {
            Log.Error(e,"");
            await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK");
            StateHasChanged();
        }
    }

}
