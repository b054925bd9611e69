using System.Net;
using AngleSharp.Dom;
using BrabeTia.Admin.Apps.Admin;
using BrabeTia.Admin.Apps.Admin.Privates;
using BrabeTia.Models.Core;
using BrabeTia.Models.Orders;
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Commons;
using Bunit;
using Line.Messaging;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using UserDataModel = BrabeTia.Models.Core.UserData;
using UserDataPage = BrabeTia.Admin.Apps.Admin.Users.UserData;

namespace BrabeTia.Admin.Tests;

/// <summary>Staff account page, own profile, dashboard and quick links (issue 3).</summary>
[Collection("db")]
public class AdminTests
{
    const string Password = "Staff#2026";
    // A 1x1 PNG.
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

    readonly AdminFixture _fixture;

    public AdminTests(AdminFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>A staff account with the password above, made through Identity.</summary>
    async Task<UserInfo> AddStaff()
    {
        var name = "s" + Guid.NewGuid().ToString("N")[..10];
        var user = new UserInfo
        {
            UserName = name, Email = name + "@example.com", EmpName = "員工" + name, UserNo = "N" + name,
            JobTitle = "專員", UserInfoId = Guid.NewGuid(), CanLogin = true, CreatedTime = DateTime.Now,
        };
        using var scope = _fixture.Web.Services.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<UserManager<UserInfo>>().CreateAsync(user, Password);
        Assert.True(result.Succeeded);
        return user;
    }

    async Task<HttpResponseMessage> SignIn(string account, string password)
    {
        var client = _fixture.Web.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        return await client.PostAsync("/public/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["account"] = account, ["password"] = password, ["returnUrl"] = "/",
        }));
    }

    /// <summary>Waits for the message box, reads it and answers OK.</summary>
    static string Answer(IRenderedComponent<MudDialogProvider> dialogs)
    {
        string text = null;
        dialogs.WaitForAssertion(() => text = dialogs.Find(".mud-message-box .mud-dialog-content").TextContent.Trim());
        dialogs.Find(".mud-message-box .mud-dialog-actions button").Click();
        dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindAll(".mud-message-box")));
        return text;
    }

    static IElement Button<T>(IRenderedComponent<T> root, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        root.FindAll("button").First(e => e.TextContent.Trim() == text);

    static void Tab<T>(IRenderedComponent<T> page, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        page.FindAll(".mud-tab").First(e => e.TextContent.Contains(text)).Click();

    [Fact]
    public async Task New_account_checks_each_input_then_creates_an_Admin_who_can_sign_in()
    {
        var id = Guid.NewGuid();
        var name = "n" + Guid.NewGuid().ToString("N")[..10];
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<UserDataPage>(ctx, ("Id", id));
        IElement Input(int i) => page.FindAll("input")[i];
        string Save()
        {
            Button(page, "儲存").Click();
            return Answer(dialogs);
        }

        Assert.Equal("新建立人員請輸入帳號", Save());
        Input(0).Change("新人");
        Input(1).Change("N001");
        Input(2).Change("admin");
        Assert.Equal("新建立人員請輸入Email", Save());
        Input(3).Change(name + ".example.com");
        Assert.Equal("Email格式錯誤", Save());
        Input(3).Change("admin@localhost");
        Assert.Equal("新建立人員請輸入密碼!", Save());
        Input(4).Change(Password);
        Assert.Equal("帳號不能重複!", Save());
        Input(2).Change(name);
        Assert.Equal("Email不能重複!", Save());
        Input(3).Change(name + "@example.com");
        Assert.Equal("已儲存!", Save());

        using var db = _fixture.NewDb();
        var user = db.Users.AsNoTracking().Single(e => e.UserInfoId == id);
        Assert.Equal((name, "新人", "N001"), (user.UserName, user.EmpName, user.UserNo));
        Assert.True(db.UserRoles.Any(e => e.UserId == user.Id && db.Roles.Any(r => r.Id == e.RoleId && r.Name == "Admin")));
        Assert.Equal(HttpStatusCode.Redirect, (await SignIn(name, Password)).StatusCode);
    }
}
