/*
 * Admin settings pages and help-text pages are rendered with bUnit, their fields are filled by
 * label, and Save is clicked. The results are then checked against the JSON stored in the setting
 * row named after each model type. The constructor snapshots every setting row and Dispose writes
 * that snapshot back, so each test in the "db" collection starts from the same settings. Help-text
 * tests insert rows named with random suffixes and search for them, so other rows in the shared
 * table cannot disturb the counts. The last test follows the pages' links and requests each
 * address over HTTP with a login cookie.
 */
using System.Net;
using AngleSharp.Dom;
using BrabeTia.Admin.Apps;
using BrabeTia.Models.Core;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Newtonsoft.Json;
using BkSystemSettings = BrabeTia.Admin.Apps.Admin.SystemSettings;
using HelpTextEdit = BrabeTia.Admin.Apps.Admin.ContentSetting.ReportContentData;
using HelpTextList = BrabeTia.Admin.Apps.Admin.ContentSetting.ReportContent;
using ReportContentRow = BrabeTia.Models.Core.ReportContent;

namespace BrabeTia.Admin.Tests;

/// <summary>
/// The settings pages and the help texts. The setting rows are shared, so each test puts them back
/// as it found them.
/// </summary>
[Collection("db")]
public class SettingsTests : IDisposable
{
    readonly AdminFixture _fixture;
    /// <summary>
    /// Setting rows as they were when the test started; Dispose re-adds them.
    /// </summary>
    readonly List<SettingRecord> _kept;

    public SettingsTests(AdminFixture fixture)
    {
        _fixture = fixture;
        using var db = _fixture.NewDb();
        // AsNoTracking leaves these entities detached from this short-lived context, so Dispose
        // can add them to another context.
        _kept = db.SettingRecord.AsNoTracking().ToList();
    }

    public void Dispose()
    {
        using var db = _fixture.NewDb();
        // Every setting row is removed, including any a test created, and the snapshot is added
        // back; one SaveChanges sends both steps.
        db.SettingRecord.RemoveRange(db.SettingRecord);
        db.SettingRecord.AddRange(_kept);
        db.SaveChanges();
    }

    T Stored<T>()
    {
        using var db = _fixture.NewDb();
        // The row is chosen by the type's short name, so Stored<AppSetting>() reads the row named
        // "AppSetting" and deserializes its JSON value. Single throws if there is no such row or
        // more than one.
        return JsonConvert.DeserializeObject<T>(db.SettingRecord.AsNoTracking().Single(e => e.SettingName == typeof(T).Name).SettingValue);
    }

    static IElement Field<T>(IRenderedComponent<T> page, string label) where T : IComponent =>
        page.FindAll(".mud-input-control").First(e => e.QuerySelector("label")?.TextContent.Trim() == label).QuerySelector("input,textarea");

    static void Type<T>(IRenderedComponent<T> page, string label, string value) where T : IComponent =>
        Field(page, label).Change(value);

    static void Switch<T>(IRenderedComponent<T> page, string label, bool value) where T : IComponent =>
        page.FindAll(".mud-switch").First(e => e.TextContent.Trim() == label).QuerySelector("input").Change(value);

    static void Click<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
        page.FindAll("button").First(e => e.TextContent.Trim() == text).Click();

    /// <summary>Opens a select and clicks an item of its list, which the popover provider shows.</summary>
    static void Pick<T>(IRenderedComponent<IComponent> host, IRenderedComponent<T> page, string label, string item) where T : IComponent
    {
        // Clicking the select's input control opens it. Its items are rendered by
        // MudPopoverProvider inside the host, not the page, so they are looked up in the host, and
        // the lookup is retried until the open popover shows the item.
        page.FindAll(".mud-select").First(e => e.QuerySelector("label")?.TextContent.Trim() == label).QuerySelector(".mud-input-control").Click();
        host.WaitForAssertion(() => host.FindAll(".mud-popover-open .mud-list-item").First(e => e.TextContent.Trim() == item).Click());
    }

    [Fact]
    public async Task CommonSettings_stores_the_fields_and_shows_them_again()
    {
        // The random suffix makes the name differ from whatever is already stored, so the wait
        // below can only pass after this save has happened.
        var name = "網站" + Guid.NewGuid().ToString("N")[..6];
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<CommonSettings>(ctx);
        Type(page, "網站名稱", name);
        Type(page, "網址", "https://shop.example/");
        Type(page, "管理人郵件1", "a@shop.example");
        Type(page, "管理人郵件3", "c@shop.example");
        Switch(page, "列表顯示時間", true);
        Type(page, "金流商店代號", "2000132");
        Type(page, "物流商店代號", "2000933");
        Type(page, "發票商店代號", "2000134");
        Type(page, "評估ID", "G-TEST1");
        Type(page, "購物車標題", "我的購物車");
        Click(page, "儲存");

        // Saving finishes asynchronously, so the check is retried until the new name appears. The
        // remaining fields come from the same row, so they are read once.
        page.WaitForAssertion(() => Assert.Equal(name, Stored<AppSetting>().systemname));
        var stored = Stored<AppSetting>();
        Assert.Equal(("https://shop.example/", "a@shop.example", "c@shop.example", true), (stored.domain, stored.email, stored.email3, stored.IsShowTimes));
        Assert.Equal(("2000132", "2000933", "2000134"), (stored.ECPaySetting.金流商店代號, stored.ECPaySetting.商店代號, stored.ECPaySetting.發票商店代號));
        Assert.Equal(("G-TEST1", "我的購物車"), (stored.GoogleSetting.GA, stored.TitleSetting.CartTitle1));

        // A fresh context renders the page again, so the values shown must come from the database
        // and not from the first page's state.
        await using var again = _fixture.CreateContext();
        var reload = AdminFixture.RenderPage<CommonSettings>(again);
        Assert.Equal(name, Field(reload, "網站名稱").GetAttribute("value"));
        Assert.Equal("2000933", Field(reload, "物流商店代號").GetAttribute("value"));
        Assert.Equal("我的購物車", Field(reload, "購物車標題").GetAttribute("value"));
    }

    [Fact]
    public async Task CommonSettings_refuses_a_malformed_email_and_shows_cart_titles_only_to_admin()
    {
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<CommonSettings>(ctx);
        // The stored setting before the rejected save, used to prove that nothing was written.
        var before = Stored<AppSetting>();
        Type(page, "網站名稱", "不該儲存");
        Type(page, "管理人郵件2", "not-an-email");
        Click(page, "儲存");
        page.WaitForAssertion(() => Assert.Contains("Email格式錯誤", page.Markup));
        // The site name was also changed, so an unchanged stored name shows that the invalid email
        // blocked the whole save.
        Assert.Equal(before.systemname, Stored<AppSetting>().systemname);
        // The default context's user sees the cart-title field; a newly added user who can log in
        // must not.
        Assert.Contains("購物車標題", page.Markup);

        var staff = "s" + Guid.NewGuid().ToString("N")[..10];
        using (var db = _fixture.NewDb())
        {
            // A random user name avoids clashing with users left by earlier runs.
            db.Users.Add(new UserInfo { UserName = staff, UserInfoId = Guid.NewGuid(), CanLogin = true });
            db.SaveChanges();
        }
        await using var other = _fixture.CreateContext(staff);
        Assert.DoesNotContain("購物車標題", AdminFixture.RenderPage<CommonSettings>(other).Markup);
    }

    [Fact]
    public async Task SystemSettings_stores_the_site_setting_and_the_LINE_Notify_tokens()
    {
        var token = "tok" + Guid.NewGuid().ToString("N")[..6];
        await using var ctx = _fixture.CreateContext();
        // The popover provider is rendered alongside the page so that the select lists opened by
        // Pick have somewhere to appear.
        var host = ctx.Render(b =>
        {
            b.OpenComponent<MudPopoverProvider>(0);
            b.CloseComponent();
            b.OpenComponent<SystemSettings>(1);
            b.CloseComponent();
        });
        var page = host.FindComponent<SystemSettings>();
        Type(page, "訂單表頭說明", "訂單說明");
        Type(page, "表頭右側(登入)", "<a>會員</a>");
        Type(page, "SMTP", "smtp.shop.example");
        Type(page, "SMTP PORT", "587");
        Switch(page, "SSL", true);
        Switch(page, "啟用批號", true);
        Type(page, "後台每頁顯示設定", "25");
        Pick(host, page, "Banner設定", "單張");
        Pick(host, page, "樣板權限", "樣板與內容");
        Type(page, "通知人2", token);
        Click(page, "儲存");

        // Both settings are written by the same click; the wait is on the token, and the
        // AppSetting values are checked afterwards.
        page.WaitForAssertion(() => Assert.Equal(token, Stored<LineNotifySetting>().Token2));
        var stored = Stored<AppSetting>();
        Assert.Equal(("訂單說明", "<a>會員</a>"), (stored.MemberSetting.MemberCenterOrderContent, stored.HeaderSetting.AuthedRight));
        Assert.Equal(("smtp.shop.example", 587, true), (stored.MailSetting.EmailSMTPServer, stored.MailSetting.EmailSMTPPort, stored.MailSetting.IsSSL));
        // IsSideTool is expected to be false although the test never touches it. The 1 and 2 are
        // the values expected for the items picked above.
        Assert.Equal((true, false, 25, 1, 2), (stored.EnableBatch, stored.IsSideTool, stored.RowsPerPage, stored.BannerType, stored.TemplateLevel));
    }

    [Fact]
    public async Task Bk_SystemSettings_stores_name_url_and_barcode_split()
    {
        var name = "站" + Guid.NewGuid().ToString("N")[..6];
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<BkSystemSettings>(ctx);
        Type(page, "網站名稱", name);
        Type(page, "網址", "https://bk.example/");
        Type(page, "條碼分隔符號", "|");
        Click(page, "儲存");

        page.WaitForAssertion(() => Assert.Equal(name, Stored<AppSetting>().systemname));
        Assert.Equal(("https://bk.example/", "|"), (Stored<AppSetting>().domain, Stored<AppSetting>().BarcodeSplit));
    }

    [Fact]
    public async Task SignUpSetting_stores_the_switch_and_rows_per_page()
    {
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<BrabeTia.Admin.Apps.Activity.SignUpSetting>(ctx);
        Switch(page, "啟用活動/課程", true);
        Type(page, "每頁幾筆", "37");
        Click(page, "儲存");

        // The value 37 differs from any ordinary page size, so a match shows that this save took
        // effect.
        page.WaitForAssertion(() => Assert.Equal(37, Stored<BrabeTia.Models.Core.SignUpSetting>().PagePerCount));
        Assert.True(Stored<BrabeTia.Models.Core.SignUpSetting>().BackUse);
    }

    /// <summary>
    /// Inserts a help-text row with the given name and sort value, and with content "說明" plus the
    /// name. The row is returned so tests can use its id.
    /// </summary>
    ReportContentRow AddHelpText(string name, int sortBy)
    {
        using var db = _fixture.NewDb();
        var row = new ReportContentRow { ReportContentId = Guid.NewGuid(), ReportContentName = name, SortBy = sortBy, ReportContentData = "說明" + name };
        db.ReportContent.Add(row);
        db.SaveChanges();
        return row;
    }

    /// <summary>Searches the list once its first load is over and waits for the reload to end.</summary>
    static void Search(IRenderedComponent<HelpTextList> page, string text)
    {
        // Waits until the first load has shown rows and stopped loading, so the search is not
        // typed while that load is still running.
        page.WaitForAssertion(() => Assert.True(page.FindAll("tbody tr").Any() && !page.FindAll(".mud-table-loading").Any()));
        // The first input on the page is taken as the search box.
        page.Find("input").Change(text);
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".mud-table-loading")));
    }

    static List<string> Names(IRenderedComponent<HelpTextList> page) =>
        page.FindAll("tbody tr").Select(e => e.QuerySelector("td").TextContent.Trim()).ToList();

    [Fact]
    public async Task HelpText_list_searches_sorts_by_both_columns_and_deletes()
    {
        // Only the three rows below contain this tag. The "其他" row does not, which checks that the
        // search filters.
        var tag = Guid.NewGuid().ToString("N")[..6];
        AddHelpText(tag + "B", 1);
        AddHelpText(tag + "C", 2);
        // Sort values B=1, C=2 and A=3 give the order B, C, A by sort value but A, B, C by name,
        // so each column's sort shows a different result.
        var doomed = AddHelpText(tag + "A", 3);
        AddHelpText("其他" + Guid.NewGuid().ToString("N")[..6], 0);
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<HelpTextList>(ctx);
        Search(page, tag);
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count));
        page.FindAll(".mud-table-sort-label").First(e => e.TextContent.Trim() == "排序").Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { tag + "B", tag + "C", tag + "A" }, Names(page)));
        page.FindAll(".mud-table-sort-label").First(e => e.TextContent.Trim() == "名稱").Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { tag + "A", tag + "B", tag + "C" }, Names(page)));

        AdminFixture.WaitForTables(page);
        // The icon button in row A acts as its delete button.
        page.FindAll("tbody tr").First(e => e.TextContent.Contains(tag + "A")).QuerySelector(".mud-icon-button").Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { tag + "B", tag + "C" }, Names(page)));
        using var db = _fixture.NewDb();
        // The row must be gone from the database, not only from the list.
        Assert.False(db.ReportContent.Any(e => e.ReportContentId == doomed.ReportContentId));
    }

    [Fact]
    public async Task HelpText_edit_inserts_a_new_id_and_updates_an_existing_one()
    {
        var id = Guid.NewGuid();
        await using var ctx = _fixture.CreateContext();
        // The Id is a new GUID with no row behind it, so the first valid save must insert.
        var page = AdminFixture.RenderPage<HelpTextEdit>(ctx, ("Id", id));
        ReportContentRow Row()
        {
            using var db = _fixture.NewDb();
            return db.ReportContent.AsNoTracking().SingleOrDefault(e => e.ReportContentId == id);
        }
        // Empty required fields show their errors and store nothing.
        Click(page, "儲存");
        page.WaitForAssertion(() => Assert.Contains("請輸入名稱", page.Markup));
        Assert.Null(Row());
        Type(page, "名稱", "退貨說明");
        Type(page, "排序", "4");
        Type(page, "說明", "七日內可退貨");
        Click(page, "儲存");
        page.WaitForAssertion(() => Assert.NotNull(Row()));
        // CreatedBy is expected to be the admin user's id, the user of the default context.
        var admin = _fixture.NewDb().Users.AsNoTracking().Single(e => e.UserName == "admin").UserInfoId;
        Assert.Equal(("退貨說明", 4, "七日內可退貨", admin), (Row().ReportContentName, Row().SortBy, Row().ReportContentData, Row().CreatedBy));

        await using var again = _fixture.CreateContext();
        var edit = AdminFixture.RenderPage<HelpTextEdit>(again, ("Id", id));
        Assert.Equal("退貨說明", Field(edit, "名稱").GetAttribute("value"));
        Type(edit, "說明", "十日內可退貨");
        Click(edit, "儲存");
        edit.WaitForAssertion(() => Assert.Equal("十日內可退貨", Row().ReportContentData));
        using var db = _fixture.NewDb();
        // Exactly one row with this id remains, so the second save updated the row instead of
        // inserting another.
        Assert.Equal(1, db.ReportContent.Count(e => e.ReportContentId == id));
    }

    [Fact]
    public async Task HelpText_edits_left_unsaved_show_neither_in_the_list_nor_in_the_editor()
    {
        // The name is "原名" plus six hex characters. [..4] below keeps "原名" and the first two of
        // them.
        var row = AddHelpText("原名" + Guid.NewGuid().ToString("N")[..6], 0);
        await using var ctx = _fixture.CreateContext();
        var list = AdminFixture.RenderPage<HelpTextList>(ctx);
        Search(list, row.ReportContentName);
        Assert.Single(list.FindAll("tbody tr"));

        var edit = AdminFixture.RenderPage<HelpTextEdit>(ctx, ("Id", row.ReportContentId));
        Type(edit, "名稱", "未儲存的名稱");
        // Leaves the editor without saving.
        Click(edit, "返回");

        // A different, shorter search text forces a fresh load. The list must still show the
        // stored name, not "未儲存的名稱".
        Search(list, row.ReportContentName[..4]);
        Assert.Contains(row.ReportContentName, Names(list));
        // A newly rendered editor must also show the stored name.
        Assert.Equal(row.ReportContentName, Field(AdminFixture.RenderPage<HelpTextEdit>(ctx, ("Id", row.ReportContentId)), "名稱").GetAttribute("value"));
    }

    [Fact]
    public async Task HelpText_menu_and_page_links_reach_the_pages()
    {
        var row = AddHelpText("連結" + Guid.NewGuid().ToString("N")[..6], 0);
        await using var ctx = _fixture.CreateContext();
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        // The collected links start with the menu URLs of the two program entries chosen by id;
        // Follow appends the addresses reached by clicking.
        var links = RouteInit.GetPrograms().Where(e => e.ProgramId is 203 or 1905).Select(e => e.ProgramUrl).ToList();
        var list = AdminFixture.RenderPage<HelpTextList>(ctx);
        Search(list, row.ReportContentName);
        Assert.Single(list.FindAll("tbody tr"));
        // Navigation ends asynchronously, so each link is read once the address has moved.
        void Follow(Action click)
        {
            var from = nav.Uri;
            click();
            list.WaitForAssertion(() => Assert.NotEqual(from, nav.Uri));
            links.Add(new Uri(nav.Uri).AbsolutePath);
        }
        Follow(() => Click(list, "檢視"));
        // 檢視 leads to the data page for this row's id.
        Assert.Equal($"/contentsetting/data/{row.ReportContentId}", links[^1]);
        Follow(() => list.Find(".mud-toolbar .mud-icon-button").Click());
        // Follows 返回 from the editor, rendered in the same context so it shares the navigation
        // manager.
        Follow(() => Click(AdminFixture.RenderPage<HelpTextEdit>(ctx, ("Id", row.ReportContentId)), "返回"));

        // Redirects are not followed, so the login's Set-Cookie header can be read, and a redirect
        // on any link shows up as a status other than 200.
        var client = _fixture.Web.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var login = await client.PostAsync("/public/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["account"] = "admin", ["password"] = _fixture.Configuration["Admin:Password"], ["returnUrl"] = "/",
        }));
        // Keeps only the first cookie's name=value pair and drops its attributes.
        var cookie = login.Headers.GetValues("Set-Cookie").First().Split(';')[0];
        foreach (var link in links)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, link);
            request.Headers.Add("Cookie", cookie);
            var response = await client.SendAsync(request);
            // The link is passed as the message, so a failure names the address that failed.
            Assert.True(response.StatusCode == HttpStatusCode.OK, link);
            // The body is also checked for the not-found text, so a page that answers 200 but
            // shows that text still fails.
            Assert.DoesNotContain("找不到此頁面", await response.Content.ReadAsStringAsync());
        }
    }
}
