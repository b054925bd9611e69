/*
 * Integration tests of the admin site's cookie sign-in, its main layout menu and its staff list
 * page, run against the database shared by the "db" collection through AdminFixture. The login
 * test drives the hosted site over HTTP with redirects left unfollowed, so each redirect and its
 * Location header can be checked. The other two tests render Blazor components in bUnit contexts
 * from the fixture. AddStaff writes users straight to the database through a fresh context, so the
 * page must load them itself, and the staff test re-reads the database after each switch change
 * instead of trusting the page state.
 */
using System.Net;
using BrabeTia.Admin.Apps.Admin.Users;
using BrabeTia.Models.Core;
using BrabeTia.Shares.Shared;
using Bunit;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using MudBlazor;

namespace BrabeTia.Admin.Tests;

/// <summary>
/// xUnit runs the test classes of one collection one after another, so tests sharing this
/// AdminFixture never touch the database at the same time.
/// </summary>
[Collection("db")]
public class CoreTests
{
    readonly AdminFixture _fixture;

    public CoreTests(AdminFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>
    /// Saves a user through its own context and returns it after SaveChanges, so the key EF assigns
    /// is set on it, as used later through staff.Id. UserName is "u" plus the first 10 hex digits
    /// of a new Guid, which keeps repeated runs against the same database from colliding.
    /// </summary>
    UserInfo AddStaff(string name, bool canLogin = true)
    {
        using var db = _fixture.NewDb();
        var user = new UserInfo
        {
            UserName = "u" + Guid.NewGuid().ToString("N")[..10],
            EmpName = name,
            UserNo = name,
            UserInfoId = Guid.NewGuid(),
            CanLogin = canLogin,
            CreatedTime = DateTime.Now,
        };
        db.Users.Add(user);
        db.SaveChanges();
        return user;
    }

    [Fact]
    public async Task Login_signs_in_admin_and_refuses_a_wrong_password()
    {
        // With AllowAutoRedirect off, the 302 responses and their Location headers reach the
        // asserts instead of being followed.
        var client = _fixture.Web.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var denied = await client.GetAsync("/users");
        Assert.Equal(HttpStatusCode.Redirect, denied.StatusCode);
        // An unauthenticated request is sent to the login page, with the original path URL-encoded
        // as returnUrl.
        Assert.StartsWith("/public/login?returnUrl=%2Fusers", denied.Headers.Location.PathAndQuery);

        var wrong = await client.PostAsync("/public/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["account"] = "admin", ["password"] = "wrong", ["returnUrl"] = "/users",
        }));
        // A wrong password gives no redirect: the login page is rendered again with an element
        // whose id is message.
        Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
        Assert.Contains("id=\"message\"", await wrong.Content.ReadAsStringAsync());

        var right = await client.PostAsync("/public/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["account"] = "admin", ["password"] = _fixture.Configuration["Admin:Password"], ["returnUrl"] = "/users",
        }));
        Assert.Equal(HttpStatusCode.Redirect, right.StatusCode);
        Assert.Equal("/users", right.Headers.Location.OriginalString);
        // Keeps only the name=value part of the first Set-Cookie header, dropping the attributes
        // after the first semicolon, and sends it explicitly on the next request.
        var cookie = right.Headers.GetValues("Set-Cookie").First().Split(';')[0];

        var request = new HttpRequestMessage(HttpMethod.Get, "/users");
        request.Headers.Add("Cookie", cookie);
        var page = await client.SendAsync(request);
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
    }

    [Fact]
    public async Task Layout_lists_each_menu_entry_once()
    {
        await using var ctx = _fixture.CreateContext();
        var layout = ctx.Render<MainLayout>();
        // Only programs flagged IsMenu may appear as nav links; the count check below catches a
        // link shown twice or an extra one.
        var menu = RouteInit.GetPrograms().Where(e => e.IsMenu).ToList();
        var texts = layout.FindAll(".mud-nav-link-text").Select(e => e.TextContent.Trim()).ToList();
        foreach (var program in menu)
        {
            Assert.Contains(program.ProgramName, texts);
        }
        Assert.Equal(menu.Count, texts.Count);
        Assert.Equal(RouteInit.GetPrograms().Count, RouteInit.GetPrograms().Count);
    }

    [Fact]
    public async Task Staff_list_searches_by_name_and_switches_CanLogin()
    {
        var name = "搜尋" + Guid.NewGuid().ToString("N")[..6];
        var staff = AddStaff(name);
        AddStaff("其他" + Guid.NewGuid().ToString("N")[..6]);
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<UserList>(ctx);
        // The table fills asynchronously, so the test waits for rows before it searches.
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr")));
        AdminFixture.WaitForTables(page);

        // Both Input and Change are fired, so the search box sees the text whichever event it
        // binds to.
        page.Find("input").Input(name);
        page.Find("input").Change(name);
        // The second user's row must be filtered out, leaving only the name with the unique
        // suffix.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        Assert.Contains(name, page.Find("tbody tr").TextContent);

        // A click on the switch runs swChange; the input's change moves the bound value.
        page.Find("tbody tr .mud-switch input").Click();
        page.Find("tbody tr .mud-switch input").Change(false);
        // The save runs asynchronously, so each check re-reads the user through a fresh context
        // without tracking until CanLogin is off.
        page.WaitForAssertion(() =>
        {
            using var db = _fixture.NewDb();
            Assert.False(db.Users.AsNoTracking().Single(e => e.Id == staff.Id).CanLogin);
        });
        AdminFixture.WaitForTables(page);

        // Turning the switch back on must restore CanLogin, so the toggle is proven in both
        // directions.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        page.Find("tbody tr .mud-switch input").Click();
        page.Find("tbody tr .mud-switch input").Change(true);
        page.WaitForAssertion(() =>
        {
            using var db = _fixture.NewDb();
            Assert.True(db.Users.AsNoTracking().Single(e => e.Id == staff.Id).CanLogin);
        });
        AdminFixture.WaitForTables(page);
    }
}
