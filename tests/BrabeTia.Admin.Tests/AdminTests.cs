/*
 * Exercises the staff-account page, the personal profile page and the dashboard against the one
 * test database shared through the "db" collection fixture. Each test makes its own staff account
 * through Identity on the web host. It renders pages in a bunit context signed in as that account
 * or as admin, then drives inputs and buttons and reads each message box through Answer. It checks
 * saved rows with a fresh context from NewDb, and checks sign-ins by posting to the login
 * endpoint. Names built from new GUIDs keep tests apart, so rows left by other tests or earlier
 * runs do not clash.
 */
using System.Globalization;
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
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Index = BrabeTia.Admin.Apps.Admin.Index;
using UserDataModel = BrabeTia.Models.Core.UserData;
using UserDataPage = BrabeTia.Admin.Apps.Admin.Users.UserData;

namespace BrabeTia.Admin.Tests;

/// <summary>Staff account page, own profile, dashboard and quick links (issue 3).</summary>
[Collection("db")]
public class AdminTests
{
    /// <summary>
    /// Password for every account AddStaff makes; CreateAsync must succeed with it, so it meets the
    /// host's Identity password rules. Tests also use it to show that the old password stops
    /// working after a change.
    /// </summary>
    const string Password = "Staff#2026";
    // A 1x1 PNG.
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

    /// <summary>
    /// One instance for the whole collection; xUnit hands the same fixture to every test class in
    /// "db".
    /// </summary>
    readonly AdminFixture _fixture;

    public AdminTests(AdminFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>A staff account with the password above, made through Identity.</summary>
    async Task<UserInfo> AddStaff()
    {
        // The first ten hex characters of a new GUID make the name unique in practice, so an
        // 11-character name such as "s" plus ten characters never meets an existing account.
        var name = "s" + Guid.NewGuid().ToString("N")[..10];
        // UserInfoId is apart from the Identity key Id: pages take UserInfoId as their Id
        // parameter, while checks through NewDb compare against Id.
        var user = new UserInfo
        {
            UserName = name, Email = name + "@example.com", EmpName = "員工" + name, UserNo = "N" + name,
            JobTitle = "專員", UserInfoId = Guid.NewGuid(), CanLogin = true, CreatedTime = DateTime.Now,
        };
        // Built from the web host's services, so the account gets the same Identity setup as the
        // login endpoint SignIn posts to.
        using var scope = _fixture.Web.Services.CreateScope();
        // CreateAsync also sets the security stamp on this object, which later tests compare with
        // the saved stamp after a password change.
        var result = await scope.ServiceProvider.GetRequiredService<UserManager<UserInfo>>().CreateAsync(user, Password);
        Assert.True(result.Succeeded);
        return user;
    }

    /// <summary>
    /// Tests read the raw status: a 302 Redirect means the sign-in was accepted, while a 200 OK
    /// means the login form came back and the sign-in was refused.
    /// </summary>
    async Task<HttpResponseMessage> SignIn(string account, string password)
    {
        // Redirects are not followed, or a successful sign-in would end as the followed page's
        // status instead of the Redirect.
        var client = _fixture.Web.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        return await client.PostAsync("/public/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["account"] = account, ["password"] = password, ["returnUrl"] = "/",
        }));
    }

    /// <summary>Waits for the message box, reads it and answers OK.</summary>
    static string Answer<T>(IRenderedComponent<T> dialogs) where T : IComponent
    {
        // Set inside the assertion, so it holds the box's text from the attempt that found it.
        string text = null;
        // WaitForAssertion retries until Find succeeds or the fixture's default wait timeout runs
        // out, so a box that never appears fails the test.
        dialogs.WaitForAssertion(() => text = dialogs.Find(".mud-message-box .mud-dialog-content").TextContent.Trim());
        // The box's first action button is taken as OK.
        dialogs.Find(".mud-message-box .mud-dialog-actions button").Click();
        // Waiting for the box to close keeps the next Answer from reading this same box again.
        dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindAll(".mud-message-box")));
        return text;
    }

    /// <summary>
    /// Matches the trimmed text exactly; First throws when nothing matches, so a missing button
    /// fails the test.
    /// </summary>
    static IElement Button<T>(IRenderedComponent<T> root, string text) where T : IComponent =>
        root.FindAll("button").First(e => e.TextContent.Trim() == text);

    /// <summary>
    /// Matched by containment, since a tab's text may hold more than its label.
    /// </summary>
    static void Tab<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
        page.FindAll(".mud-tab").First(e => e.TextContent.Contains(text)).Click();

    [Fact]
    public async Task New_account_checks_each_input_then_creates_an_Admin_who_can_sign_in()
    {
        // A fresh Id found in no row makes the page treat the account as new.
        var id = Guid.NewGuid();
        var name = "n" + Guid.NewGuid().ToString("N")[..10];
        await using var ctx = _fixture.CreateContext();
        // Rendered on its own so the message boxes the page opens appear here, where Answer looks
        // for them.
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<UserDataPage>(ctx, ("Id", id));
        // By position, as the final checks bear out: 0 name, 1 number, 2 account, 3 e-mail, 4
        // password.
        IElement Input(int i) => page.FindAll("input")[i];
        string Save()
        {
            Button(page, "儲存").Click();
            return Answer(dialogs);
        }

        // Each Save fills only what the previous message asked for, so every message pins down one
        // check and the order in which the page makes them.
        Assert.Equal("新建立人員請輸入帳號", Save());
        Input(0).Change("新人");
        Input(1).Change("N001");
        // "admin" is an existing account, set now so the duplicate-account check fires once e-mail
        // and password pass.
        Input(2).Change("admin");
        Assert.Equal("新建立人員請輸入Email", Save());
        Input(3).Change(name + ".example.com");
        Assert.Equal("Email格式錯誤", Save());
        // An address the later duplicate message shows is already taken; it has the right format,
        // so it passes the format check.
        Input(3).Change("admin@localhost");
        Assert.Equal("新建立人員請輸入密碼!", Save());
        Input(4).Change(Password);
        // The duplicate account is reported first, even though the e-mail is also a duplicate, so
        // account uniqueness is checked before e-mail uniqueness.
        Assert.Equal("帳號不能重複!", Save());
        Input(2).Change(name);
        Assert.Equal("Email不能重複!", Save());
        Input(3).Change(name + "@example.com");
        Assert.Equal("已儲存!", Save());

        using var db = _fixture.NewDb();
        var user = db.Users.AsNoTracking().Single(e => e.UserInfoId == id);
        Assert.Equal((name, "新人", "N001"), (user.UserName, user.EmpName, user.UserNo));
        // The new account must be linked to the role named Admin through UserRoles.
        Assert.True(db.UserRoles.Any(e => e.UserId == user.Id && db.Roles.Any(r => r.Id == e.RoleId && r.Name == "Admin")));
        Assert.Equal(HttpStatusCode.Redirect, (await SignIn(name, Password)).StatusCode);
    }

    [Fact]
    public async Task Existing_account_opens_with_its_data_and_saves_changes_and_a_new_password()
    {
        var staff = await AddStaff();
        // Contact data lives in its own table, keyed by UserInfoId rather than the Identity Id.
        using (var db = _fixture.NewDb())
        {
            db.UserData.Add(new UserDataModel { UserId = staff.UserInfoId, Phone = "0911", Address = "台中" });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<UserDataPage>(ctx, ("Id", staff.UserInfoId));
        var inputs = page.FindAll("input");
        Assert.Equal(new[] { staff.EmpName, staff.UserNo, staff.UserName, staff.Email }, inputs.Take(4).Select(e => e.GetAttribute("value")));
        // An existing account's user name cannot be edited.
        Assert.True(inputs[2].HasAttribute("disabled"));
        // The switch shows CanLogin, which AddStaff set to true.
        Assert.True(page.FindComponent<MudSwitch<bool>>().Instance.Value);

        inputs[0].Change("改名");
        // Inputs are looked up again after a change, because a render may replace the elements an
        // earlier list holds.
        page.FindAll("input")[4].Change("123");
        Button(page, "儲存").Click();
        // The page passes on Identity's password-rule error, which begins with this text.
        Assert.Contains("Passwords must", Answer(dialogs));
        page.FindAll("input")[4].Change("New#2026x");
        Button(page, "儲存").Click();
        Assert.Equal("已儲存!", Answer(dialogs));
        Tab(page, "聯絡資料");
        Assert.Equal(new[] { "0911", "台中" }, page.FindAll("input").Take(2).Select(e => e.GetAttribute("value")));

        using var check = _fixture.NewDb();
        var saved = check.Users.AsNoTracking().Single(e => e.Id == staff.Id);
        // Fields left alone, and CanLogin, keep their values through the save.
        Assert.Equal(("改名", staff.UserNo, staff.Email, true), (saved.EmpName, saved.UserNo, saved.Email, saved.CanLogin));
        // A new security stamp ends the sessions signed in with the old password.
        Assert.NotEqual(staff.SecurityStamp, saved.SecurityStamp);
        Assert.Equal(HttpStatusCode.Redirect, (await SignIn(staff.UserName, "New#2026x")).StatusCode);
        // OK here means the login form came back, so the old password is refused.
        Assert.Equal(HttpStatusCode.OK, (await SignIn(staff.UserName, Password)).StatusCode);
    }

    [Fact]
    public async Task Contact_tab_saves_phone_address_and_a_photo()
    {
        var staff = await AddStaff();
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<UserDataPage>(ctx, ("Id", staff.UserInfoId));
        Tab(page, "聯絡資料");
        page.FindAll("input")[0].Change("0922");
        page.FindAll("input")[1].Change("高雄");
        Button(page, "更新").Click();
        Assert.Equal("已儲存!", Answer(dialogs));
        // Uploaded after the update; the row is polled below because the upload handler finishes
        // asynchronously.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "me.png"));

        // The stored name is the account's UserInfoId with a .png extension.
        var file = $"{staff.UserInfoId}.png";
        page.WaitForAssertion(() =>
        {
            using var db = _fixture.NewDb();
            var row = db.UserData.AsNoTracking().Single(e => e.UserId == staff.UserInfoId);
            Assert.Equal(("0922", "高雄", file), (row.Phone, row.Address, row.UserIconFileName));
        });
        // The fixture's environment points the web root at the source wwwroot, so the file lands
        // there and is deleted to leave no trace between runs.
        var path = Path.Combine(AdminFixture.SrcDir, "wwwroot", "uploads", "users", file);
        Assert.Equal(Png, File.ReadAllBytes(path));
        File.Delete(path);
    }

    [Fact]
    public async Task Permission_tab_lists_sub_programs_and_stores_each_switch()
    {
        var staff = await AddStaff();
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<UserDataPage>(ctx, ("Id", staff.UserInfoId));
        Tab(page, "權限控制");
        // Top-level programs have PProgramId 0 and are listed by SortBy.
        var programs = RouteInit.GetPrograms();
        Assert.Equal(programs.Where(e => e.PProgramId == 0).OrderBy(e => e.SortBy).Select(e => e.ProgramName),
            page.FindAll(".mud-list a").Select(e => e.TextContent));

        // Opening the group shows its children (parent 501) in a table; both sides are ordered
        // before comparing because only the set of names is checked.
        page.FindAll(".mud-list a").First(e => e.TextContent == "產品管理").Click();
        Assert.Equal(programs.Where(e => e.PProgramId == 501).Select(e => e.ProgramName).Order(),
            page.FindAll("tbody tr td:first-child").Select(e => e.TextContent).Order());
        // Column 0 sets IsEnter and column 1 sets IsEdit on this row's item, 502, as the expected
        // rights show.
        IElement Switch(int col) => page.FindAll("tbody tr").First(e => e.TextContent.Contains("產品項目")).QuerySelectorAll(".mud-switch input")[col];
        // A click runs swChange; the input's change then moves the bound value.
        Switch(0).Click();
        Switch(0).Change(true);
        Switch(1).Click();
        Switch(1).Change(true);
        Switch(0).Click();
        Switch(0).Change(false);
        // Turns on the first top-level program, which gives the row with ItemId 1 and IsEnter
        // true.
        page.FindAll(".mud-list .mud-switch input")[0].Click();

        using var db = _fixture.NewDb();
        var rights = db.UserRight.AsNoTracking().Where(e => e.UserId == staff.UserInfoId).OrderBy(e => e.ItemId)
            .Select(e => new { e.ItemId, e.IsEnter, e.IsEdit }).ToList();
        // Trace: enter on, edit on, enter off leaves item 502 with IsEnter false and IsEdit true;
        // only touched items get rows.
        Assert.Equal(new[] { new { ItemId = 1, IsEnter = true, IsEdit = false }, new { ItemId = 502, IsEnter = false, IsEdit = true } }, rights);
    }

    [Fact]
    public async Task Line_tab_shows_for_a_linked_account_and_pushes_the_typed_text()
    {
        var staff = await AddStaff();
        var lineId = "U" + Guid.NewGuid().ToString("N");
        using (var db = _fixture.NewDb())
        {
            db.UserLinkLine.Add(new UserLinkLine { UserId = staff.UserInfoId, LineUserId = lineId });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        // An Id with no LINE link gets no LINE tab.
        var unlinked = AdminFixture.RenderPage<UserDataPage>(ctx, ("Id", Guid.NewGuid()));
        Assert.DoesNotContain(unlinked.FindAll(".mud-tab"), e => e.TextContent.Contains("LINE"));

        var page = AdminFixture.RenderPage<UserDataPage>(ctx, ("Id", staff.UserInfoId));
        Tab(page, "LINE");
        page.Find("input").Change("測試訊息");
        Button(page, "送出").Click();
        // LineOutbox.Entries collects the pushes made during the run; the match needs kind,
        // recipient, text and the configured channel token.
        page.WaitForAssertion(() => Assert.Contains(LineOutbox.Entries, e => e.Kind == LineOutbox.Push && e.To == lineId
            && e.Text == "測試訊息" && e.ChannelAccessToken == _fixture.Configuration["Line:ChannelAccessToken"]));
    }

    [Fact]
    public async Task Personal_page_shows_the_user_uploads_and_deletes_the_photo_and_saves_the_profile()
    {
        var staff = await AddStaff();
        // Signed in as the new staff account, so Personal shows that account's profile.
        await using var ctx = _fixture.CreateContext(staff.UserName);
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<Personal>(ctx);
        page.WaitForAssertion(() => Assert.Contains(staff.EmpName, page.Find(".mud-card").TextContent));
        Assert.Contains("專員", page.Find(".mud-card").TextContent);

        // The upload name has no extension, yet the saved file still ends in .png, as the avatar's
        // src shows.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "photo"));
        var file = $"{staff.UserInfoId}.png";
        page.WaitForAssertion(() => Assert.Equal("/uploads/users/" + file, page.Find(".mud-avatar img").GetAttribute("src")));
        // The file is removed first; deleting the photo still reports success without it.
        File.Delete(Path.Combine(AdminFixture.SrcDir, "wwwroot", "uploads", "users", file));
        Button(page, "刪除照片").Click();
        Assert.Equal("已移除!", Answer(dialogs));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".mud-avatar img")));
        // The upload waits for its handler, which waits for the message box to be answered.
        var input = page.FindComponent<InputFile>();
        // One byte over MaxUploadSize; run on another thread so this one can answer the box the
        // upload waits on.
        var upload = Task.Run(() => input.UploadFiles(InputFileContent.CreateFromBinary(new byte[BrabeTia.Common.Constants.MaxUploadSize + 1], "big.png")));
        Assert.Equal("異動失敗", Answer(dialogs));
        await upload;

        var email = "p" + Guid.NewGuid().ToString("N")[..10] + "@example.com";
        // The file input is left out, so positions are 0 name, 1 job title, 2 phone, 3 e-mail.
        var fields = page.FindAll("input:not([type=file])");
        fields[0].Change("新名");
        fields[1].Change("主任");
        fields[2].Change("0933");
        fields[3].Input(email);
        Button(page, "更新").Click();
        Assert.Equal("已更新!", Answer(dialogs));
        using var db = _fixture.NewDb();
        var saved = db.Users.AsNoTracking().Single(e => e.Id == staff.Id);
        Assert.Equal(("新名", "主任", "0933", email), (saved.EmpName, saved.JobTitle, saved.PhoneNumber, saved.Email));
        // Identity looks accounts up by the normalized e-mail, which is saved with it.
        using var scope = _fixture.Web.Services.CreateScope();
        Assert.Equal(staff.Id, (await scope.ServiceProvider.GetRequiredService<UserManager<UserInfo>>().FindByEmailAsync(email))?.Id);
    }

    [Fact]
    public async Task Personal_password_change_needs_two_matching_entries_Identity_accepts()
    {
        var staff = await AddStaff();
        await using var ctx = _fixture.CreateContext(staff.UserName);
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<Personal>(ctx);
        // Opens the tab on each call so it also works after the profile tab has been shown.
        void Enter(string first, string second)
        {
            Tab(page, "修改密碼");
            page.FindAll("input[type=password]")[0].Input(first);
            page.FindAll("input[type=password]")[1].Input(second);
            Button(page, "修改密碼").Click();
        }
        Enter("Pw#12345", "Pw#1234X");
        // A mismatch is refused before Identity sees the password.
        Assert.Equal("密碼不相符!", Answer(dialogs));
        Enter("abc", "abc");
        // Matching entries that break Identity's rules give a general failure message.
        Assert.Equal("修改失敗!", Answer(dialogs));
        Enter("Pw#12345", "Pw#12345");
        Assert.Equal("修改完成!", Answer(dialogs));
        // A profile saved between two changes is kept by the second one.
        Tab(page, "基本資料");
        page.FindAll("input:not([type=file])")[0].Change("新名");
        Button(page, "更新").Click();
        Assert.Equal("已更新!", Answer(dialogs));
        // This second change follows the profile save; the later check that EmpName is still "新名"
        // shows it did not overwrite the profile.
        Enter("Pw#12346", "Pw#12346");
        Assert.Equal("修改完成!", Answer(dialogs));

        Assert.Equal(HttpStatusCode.Redirect, (await SignIn(staff.UserName, "Pw#12346")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await SignIn(staff.UserName, Password)).StatusCode);
        using var db = _fixture.NewDb();
        var saved = db.Users.AsNoTracking().Single(e => e.Id == staff.Id);
        Assert.Equal("新名", saved.EmpName);
        // A new security stamp ends the sessions signed in with the old password.
        Assert.NotEqual(staff.SecurityStamp, saved.SecurityStamp);
    }

    /// <summary>
    /// The dashboard test expects only type 1 with reply 0 to be listed as unanswered.
    /// </summary>
    static QAndARecord Message(string title, int type, int reply) => new()
    {
        QAndARecordId = Guid.NewGuid(), QATitle = title, QAType = type, ReplyType = reply, ContactorName = "客戶", CreatedTime = DateTime.Now,
    };

    [Fact]
    public async Task Dashboard_shows_online_count_products_quick_links_widgets_and_unanswered_messages()
    {
        var staff = await AddStaff();
        var tag = Guid.NewGuid().ToString("N")[..8];
        using (var db = _fixture.NewDb())
        {
            // SortBy 10 puts 502 before 504, which gives the quick-link order checked below:
            // products, then product classes.
            db.QuickLink.AddRange(
                new QuickLink { QuickLinkId = Guid.NewGuid(), UserInfoId = staff.UserInfoId, ProgramId = 504, SortBy = 20 },
                new QuickLink { QuickLinkId = Guid.NewGuid(), UserInfoId = staff.UserInfoId, ProgramId = 502, SortBy = 10 });
            // Creation times a year ahead are later than any row made during the run, which lets
            // the checks below find these rows on the dashboard.
            db.Product.Add(new Product { ProductId = Guid.NewGuid(), ProductName = "品" + tag, IsActive = true, LCID = CultureInfo.CurrentCulture.LCID, CreatedTime = DateTime.Now.AddYears(1) });
            db.OrderMaster.Add(new OrderMaster { OrderNo = "O" + tag, FTotal = 100, CreatedTime = DateTime.Now.AddYears(1) });
            db.QAndARecord.AddRange(Message("未回" + tag, 1, 0), Message("已回" + tag, 1, 1), Message("其他" + tag, 2, 0));
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext(staff.UserName);
        // What the start's circuit handler does when this user's connection comes up.
        var online = new OnlineCircuitHandler(ctx.Services.GetRequiredService<OnlineState>(), ctx.Services.GetRequiredService<AuthenticationStateProvider>());
        await online.OnConnectionUpAsync(null, default);
        var page = AdminFixture.RenderPage<Index>(ctx);

        page.WaitForAssertion(() => Assert.Contains("未回" + tag, page.Find(".mud-table-body").TextContent));
        Assert.DoesNotContain("已回" + tag, page.Markup);
        Assert.DoesNotContain("其他" + tag, page.Markup);
        using (var db = _fixture.NewDb())
        {
            // The second figure is the active product count in N0 format with the current culture;
            // in en-US, 1234 would read "1,234".
            Assert.Equal(new[] { "1", db.Product.Count(e => e.IsActive).ToString("N0") }, page.FindAll(".mud-paper h5").Select(e => e.TextContent));
        }
        Assert.Equal(new[] { ("/products", "產品項目"), ("/productclass", "分類設定") },
            page.FindAll("a.mud-button-filled").Select(e => (e.GetAttribute("href"), e.TextContent.Trim())));
        Assert.Contains("O" + tag, page.Markup);
        Assert.Contains("品" + tag, page.Markup);

        await online.OnConnectionDownAsync(null, default);
        Assert.Equal(0, ctx.Services.GetRequiredService<OnlineState>().GetCount());
    }

    [Fact]
    public async Task Root_address_serves_the_dashboard()
    {
        // The admin password comes from configuration.
        var login = await SignIn("admin", _fixture.Configuration["Admin:Password"]);
        var request = new HttpRequestMessage(HttpMethod.Get, "/");
        // Sends only the name=value part of the first cookie the login set, dropping attributes
        // such as path.
        request.Headers.Add("Cookie", login.Headers.GetValues("Set-Cookie").First().Split(';')[0]);
        var page = await _fixture.Web.CreateClient().SendAsync(request);
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        // Decoded because the markup may hold the Chinese text as HTML entities.
        Assert.Contains("線上人數", WebUtility.HtmlDecode(await page.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task Quick_link_dialog_adds_up_to_four_picks_a_permitted_program_and_deletes()
    {
        var staff = await AddStaff();
        using (var db = _fixture.NewDb())
        {
            // 502 and 504 may be entered and 506 may not, so the select should offer only the
            // first two.
            db.UserRight.AddRange(
                new UserRight { UserId = staff.UserInfoId, ItemId = 502, IsEnter = true },
                new UserRight { UserId = staff.UserInfoId, ItemId = 504, IsEnter = true },
                new UserRight { UserId = staff.UserInfoId, ItemId = 506, IsEnter = false });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext(staff.UserName);
        // The host shows the dialog and its select's choices.
        AdminFixture.RenderPage<Index>(ctx, out var host);
        Button(host, "設定").Click();
        host.WaitForAssertion(() => host.Find(".mud-dialog .mud-table"));
        string Add()
        {
            host.Find(".mud-dialog .mud-table-toolbar button").Click();
            return Answer(host);
        }
        // Four adds succeed and the fifth is refused.
        for (var i = 0; i < 4; i++)
        {
            Assert.Equal("新增成功", Add());
        }
        Assert.Equal("最多只能新增四筆", Add());
        host.WaitForAssertion(() => Assert.Equal(4, host.FindAll(".mud-dialog tbody tr").Count));

        // Clicking a cell of the first row opens it for editing.
        host.Find(".mud-dialog tbody tr td").Click();
        host.Find(".mud-dialog .mud-input-control.mud-select").Click();
        var choices = host.FindAll(".mud-popover-open .mud-list-item");
        // Only permitted programs are offered; 506 is left out.
        Assert.Equal(new[] { "分類設定", "產品項目" }, choices.Select(e => e.TextContent.Trim()));
        // The second choice is product items, program 502.
        choices[1].Click();
        host.Find(".mud-dialog tbody input[type=number]").Change("5");
        // The row holding an input is the one being edited; its button commits the change.
        host.FindAll(".mud-dialog tbody tr").First(e => e.QuerySelector("input") != null).QuerySelector("button").Click();
        Assert.Equal("修改成功", Answer(host));
        host.FindAll(".mud-dialog tbody tr").Last().QuerySelector("button").Click();
        Assert.Equal("刪除成功", Answer(host));

        using (var db = _fixture.NewDb())
        {
            var links = db.QuickLink.AsNoTracking().Where(e => e.UserInfoId == staff.UserInfoId).OrderBy(e => e.SortBy).ToList();
            // New links start with ProgramId 0 and, as the expected rows imply, SortBy 10, 20, 30
            // and 40; the first becomes (502, 5) and the one with 40 is deleted.
            Assert.Equal(new[] { (502, 5), (0, 20), (0, 30) }, links.Select(e => (e.ProgramId, e.SortBy)));
        }
        host.Find(".mud-dialog .mud-button-close").Click();
        // After the dialog closes, the dashboard's first link points at program 502's address.
        host.WaitForAssertion(() => Assert.Equal("/products", host.Find("a.mud-button-root").GetAttribute("href")));
    }

    [Fact]
    public async Task New_account_with_a_password_Identity_refuses_says_why_and_saves_nobody()
    {
        var id = Guid.NewGuid();
        var name = "n" + Guid.NewGuid().ToString("N")[..10];
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<UserDataPage>(ctx, ("Id", id));
        // Name and number are left empty; only account, e-mail and a weak password are given.
        page.FindAll("input")[2].Change(name);
        page.FindAll("input")[3].Change(name + "@example.com");
        page.FindAll("input")[4].Change("123");
        Button(page, "儲存").Click();

        Assert.Contains("Passwords must", Answer(dialogs));
        using var db = _fixture.NewDb();
        // Neither the Id nor the name appears, so a refused password leaves no partly saved
        // account.
        Assert.False(db.Users.Any(e => e.UserInfoId == id || e.UserName == name));
    }
}
