using System.Globalization;
using System.Net;
using BrabeTia.Admin.Apps.Activity;
using BrabeTia.Models.SignUp;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using OfficeOpenXml;
using ActivityRow = BrabeTia.Models.SignUp.Activity;
using SignUpRow = BrabeTia.Models.SignUp.SignUp;

namespace BrabeTia.Admin.Tests;

[Collection("db")]
public class ActivityTests
{
    readonly AdminFixture _fixture;

    public ActivityTests(AdminFixture fixture)
    {
        _fixture = fixture;
    }

    static string Tag() => Guid.NewGuid().ToString("N")[..8];

    T Add<T>(T row) where T : class
    {
        using var db = _fixture.NewDb();
        db.Add(row);
        db.SaveChanges();
        return row;
    }

    ActivityRow AddActivity(string name, int lcid = 0) => Add(new ActivityRow
    {
        ActivityId = Guid.NewGuid(), ActivityName = name, ActivityNo = "N" + name,
        LCID = lcid == 0 ? CultureInfo.CurrentCulture.LCID : lcid, CreatedTime = DateTime.Now, LastUpdateTime = DateTime.Now,
    });

    ActivitySetting AddSession(int activityKey, string name, int signTimes = 0, int areaKey = 0) => Add(new ActivitySetting
    {
        ActivitySettingId = Guid.NewGuid(), ActivityKey = activityKey, ActivitySettingName = name, SignTimes = signTimes,
        StatusCode = 1, ProductionAreaKey = areaKey, ActivitySDate = new DateTime(2026, 3, 1), CreatedTime = DateTime.Now,
    });

    SignUpDetail AddDetail(ActivitySetting session, string name, string pid, DateTime? time1 = null) => Add(new SignUpDetail
    {
        SignUpDetailId = Guid.NewGuid(), SignUpId = Guid.NewGuid(), ActivitySettingKey = session.ActivitySettingKey,
        SignUpName = name, SignUpPid = pid, SignUpTime1 = time1,
    });

    /// <summary>A dialog provider of the test's own, to answer the dialogs a page opens.</summary>
    static IRenderedComponent<MudDialogProvider> Dialogs(BunitContext ctx) => ctx.Render<MudDialogProvider>();

    /// <summary>Runs on the renderer's dispatcher, so no re-render falls between a find and its event.</summary>
    static void Do(IRenderedComponent<IComponent> cut, Action action) => cut.InvokeAsync(action).GetAwaiter().GetResult();

    static void ClickButton(IRenderedComponent<IComponent> cut, string text) =>
        Do(cut, () => cut.FindAll("button").First(e => e.TextContent.Trim() == text).Click());

    static void ClickTab(IRenderedComponent<IComponent> page, string text) =>
        Do(page, () => page.FindAll(".mud-tab").First(e => e.TextContent.Trim() == text).Click());

    static void RowButton(IRenderedComponent<IComponent> page, string rowText, string button) => Do(page, () =>
        page.FindAll("tbody tr").First(e => e.TextContent.Contains(rowText)).QuerySelectorAll("button").First(e => e.TextContent.Trim() == button).Click());

    static async Task Search(IRenderedComponent<IComponent> page, string keyword, DateTime? sDate = null)
    {
        var bar = page.FindComponent<BrabeTia.Shares.Shared.SearchBar>();
        Do(bar, () => bar.Find("input").Change(keyword));
        var picker = bar.FindComponent<MudDatePicker>();
        await picker.InvokeAsync(() => sDate.HasValue ? picker.Instance.GoToDate(sDate.Value, true) : picker.Instance.ClearAsync());
        ClickButton(bar, "搜尋");
    }

    [Fact]
    public async Task Activity_list_searches_adds_opens_and_deletes()
    {
        var tag = Tag();
        var first = AddActivity("甲" + tag);
        AddActivity("乙" + tag);
        AddActivity("丙" + tag, 1033);
        Add(new ActivityRow { ActivityId = Guid.NewGuid(), ActivityName = "丁" + tag, LCID = CultureInfo.CurrentCulture.LCID });
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<Activitys>(ctx);
        var dialogs = Dialogs(ctx);

        await Search(page, tag);
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count));
        Assert.DoesNotContain("丙" + tag, page.Markup);
        Assert.Equal("", page.FindAll("tbody tr").First(e => e.TextContent.Contains("丁" + tag)).QuerySelector("td[data-label='建立時間']").TextContent);
        await Search(page, tag, DateTime.Today.AddDays(-1));
        page.WaitForAssertion(() => Assert.DoesNotContain("甲" + tag, page.Markup));
        await Search(page, "甲" + tag, DateTime.Today);
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));

        ClickButton(page, "檢視");
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        Assert.EndsWith($"/activitysetting/data/{first.ActivityId}/0/0/", nav.Uri);
        page.Find(".mud-table-toolbar button").Click();
        page.WaitForAssertion(() => Assert.Matches("/activitysetting/data/[0-9a-f-]{36}$", nav.Uri));

        page.Find("tbody tr td:last-child button.mud-icon-button").Click();
        dialogs.WaitForAssertion(() => ClickButton(dialogs, "確定"));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody tr")));
        using var db = _fixture.NewDb();
        Assert.False(db.Activity.Any(e => e.ActivityKey == first.ActivityKey));
    
    }

    [Fact]
    public async Task Activity_data_saves_basic_data_description_image_and_charges()
    {
        var tag = Tag();
        var id = Guid.NewGuid();
        var other = AddActivity("他" + tag);
        Add(new ActivityCharge { ActivityChargeId = Guid.NewGuid(), ActivityKey = other.ActivityKey, ActivityChargeName = "他收費" + tag });
        var image = Add(new BrabeTia.Models.WebSites.ResourceImagesFiles
        {
            ResourceImagesFilesId = Guid.NewGuid(), Title = "圖" + tag, PureLoadPath = "/upload/", PureFileName = tag,
            Extenstion = "png", LoadPath = $"/upload/{tag}.png", CreatedTime = DateTime.Now.AddYears(1),
        });
        await using var ctx = _fixture.CreateContext();
        ctx.JSInterop.Setup<string>("TinyMceGetValue", "ActivityDescription").SetResult("<p>介紹</p>");
        var page = AdminFixture.RenderPage<ActivitysData>(ctx, ("Id", id));
        var dialogs = Dialogs(ctx);

        // Before the first save the other tabs send the user back.
        ClickTab(page, "收費設定");
        dialogs.WaitForAssertion(() => Assert.Contains("請先儲存基本資料", dialogs.Markup));
        ClickButton(dialogs, "OK");

        Do(page, () => page.FindAll("input")[0].Change("活動" + tag));
        Do(page, () => page.FindAll("input")[1].Change("NO" + tag));
        ClickButton(page, "儲存");
        dialogs.WaitForAssertion(() => ClickButton(dialogs, "OK"));
        using (var db = _fixture.NewDb())
        {
            var saved = db.Activity.Single(e => e.ActivityId == id);
            Assert.Equal(("活動" + tag, "NO" + tag, CultureInfo.CurrentCulture.LCID), (saved.ActivityName, saved.ActivityNo, saved.LCID));
        }

        ClickTab(page, "活動介紹");
        page.WaitForAssertion(() => Assert.Contains(ctx.JSInterop.Invocations, e => e.Identifier == "TinyMceSetContent"));
        ClickButton(page, "儲存");
        dialogs.WaitForAssertion(() => ClickButton(dialogs, "OK"));
        using (var db = _fixture.NewDb())
        {
            Assert.Equal("<p>介紹</p>", db.Activity.Single(e => e.ActivityId == id).ActivityDescription);
        }

        ClickTab(page, "活動圖片");
        ClickButton(page, "加入圖片");
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-checkbox").First(e => e.TextContent.Contains("圖" + tag)).QuerySelector("input").Change(true));
        ClickButton(dialogs, "確定");
        page.WaitForAssertion(() => Assert.Contains($"/upload/{tag}_1.png", page.Markup));
        using (var db = _fixture.NewDb())
        {
            Assert.Equal(image.ResourceImagesFilesId, db.ActivityImage.Single(e => e.ActivityId == id).ResourceImagesFilesId);
        }

        // The charges grid lists this activity's charges only.
        var key = _fixture.NewDb().Activity.Single(e => e.ActivityId == id).ActivityKey;
        Add(new ActivityCharge { ActivityChargeId = Guid.NewGuid(), ActivityKey = key, ActivityChargeName = "既有", SortBy = 10 });
        ClickTab(page, "收費設定");
        page.WaitForAssertion(() => Assert.Contains("既有", page.Find("tbody").TextContent));
        ClickButton(page, "加入項目");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        Assert.DoesNotContain("他收費" + tag, page.Markup);
        Do(page, () => page.FindAll("tbody tr").Last().Click());
        Do(page, () => page.FindAll("tbody tr input")[0].Change("成人"));
        Do(page, () => page.FindAll("tbody tr input")[1].Change("500"));
        Do(page, () => page.FindAll("tbody tr").Last().QuerySelector("button").Click());
        page.WaitForAssertion(() => Assert.Contains("成人", page.Find("tbody").TextContent));
        using (var db = _fixture.NewDb())
        {
            var charge = db.ActivityCharge.Single(e => e.ActivityKey == key && e.SortBy == 20);
            Assert.Equal(("成人", 500m), (charge.ActivityChargeName, charge.ActivityChargeAmount));
        }
        Do(page, () => page.Find("tbody tr td[data-label='操作'] button").Click());
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
    }

    [Fact]
    public async Task Sessions_tab_adds_edits_changes_status_copies_and_deletes()
    {
        var tag = Tag();
        var activity = AddActivity("課" + tag);
        var session = AddSession(activity.ActivityKey, "場" + tag, areaKey: 7);
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<ActivitysData>(ctx, ("Id", activity.ActivityId));
        ClickTab(page, "建立/開課");
        page.WaitForAssertion(() => Assert.Contains("場" + tag, page.Find("tbody").TextContent));
        ClickButton(page, "加入項目");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));

        // Inline edit; the area link row takes the activity's key.
        Do(page, () => page.FindAll("tbody tr").First(e => e.TextContent.Contains("場" + tag)).Click());
        Do(page, () => page.FindAll("tbody tr input")[0].Change("NO" + tag));
        Do(page, () => page.FindAll("tbody tr input")[1].Change("改" + tag));
        Do(page, () => page.FindAll("tbody tr").First(e => e.QuerySelector("input") != null).QuerySelector("td:last-child button").Click());
        page.WaitForAssertion(() => Assert.Contains("改" + tag, page.Find("tbody").TextContent));
        using (var db = _fixture.NewDb())
        {
            Assert.Equal("改" + tag, db.ActivitySetting.Single(e => e.ActivitySettingKey == session.ActivitySettingKey).ActivitySettingName);
            var link = db.ActivityLinkTo.Single(e => e.ActivitySettingKey == session.ActivitySettingKey);
            Assert.Equal((activity.ActivityKey, 7, 0), (link.ActivityKey, link.ToKey, link.LinkType));
        }

        RowButton(page, "改" + tag, "結束報名");
        page.WaitForAssertion(() => Assert.Contains("結束報名", page.FindAll("tbody tr").First(e => e.TextContent.Contains("改" + tag)).QuerySelector("td").TextContent));
        RowButton(page, "改" + tag, "課程關閉");
        page.WaitForAssertion(() => Assert.Equal(4, _fixture.NewDb().ActivitySetting.Single(e => e.ActivitySettingKey == session.ActivitySettingKey).StatusCode));

        RowButton(page, "改" + tag, "課程複製");
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count));
        var copy = _fixture.NewDb().ActivitySetting.Single(e => e.ActivitySettingNo == "複製-NO" + tag);
        Assert.Equal(("改" + tag, 0, activity.ActivityKey), (copy.ActivitySettingName, copy.StatusCode, copy.ActivityKey));

        Do(page, () => page.FindAll("tbody tr").First(e => e.TextContent.Contains("複製-")).QuerySelector("td[data-label='操作'] button.mud-icon-button").Click());
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        Assert.False(_fixture.NewDb().ActivitySetting.Any(e => e.ActivitySettingKey == copy.ActivitySettingKey));
    }

    [Fact]
    public async Task Sign_up_list_searches_sorts_exports_opens_and_deletes()
    {
        var tag = Tag();
        var activity = AddActivity("活" + tag);
        var session = AddSession(activity.ActivityKey, "場" + tag);
        SignUpRow Person(string name, bool withSession = true) => Add(new SignUpRow
        {
            SignUpId = Guid.NewGuid(), ContactName = name + tag, Phone = "09" + name, CreatedTime = DateTime.Now,
            ActivityKey = withSession ? activity.ActivityKey : 0, ActivitySettingKey = withSession ? session.ActivitySettingKey : 0,
        });
        var b = Person("b");
        Person("a");
        Person("c", false);
        var detail = Add(new SignUpDetail { SignUpDetailId = Guid.NewGuid(), SignUpKey = b.SignUpKey, SignUpName = "員" + tag });
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<BrabeTia.Admin.Apps.Activity.SignUp>(ctx);
        var dialogs = Dialogs(ctx);
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr")));

        await Search(page, tag, DateTime.Today.AddDays(1));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody tr")));
        await Search(page, tag, DateTime.Today);
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count));
        var row = page.FindAll("tbody tr").First(e => e.TextContent.Contains("b" + tag)).TextContent;
        Assert.Contains("活" + tag, row);
        Assert.Contains("場" + tag, row);
        Assert.Contains("2026/03/01", row);

        string Names() => string.Join(",", page.FindAll("tbody td[data-label='報名人員']").Select(e => e.TextContent[..1]));
        Do(page, () => page.FindAll(".mud-table-sort-label")[0].Click());
        page.WaitForAssertion(() => Assert.Equal("a,b,c", Names()));
        Do(page, () => page.FindAll(".mud-table-sort-label")[0].Click());
        page.WaitForAssertion(() => Assert.Equal("c,b,a", Names()));

        ClickButton(page, "匯出");
        var export = ctx.JSInterop.Invocations["saveAsFile"].Single();
        using (var package = new ExcelPackage(new MemoryStream((byte[])export.Arguments[1])))
        {
            var sheet = package.Workbook.Worksheets.First();
            Assert.Equal("報名人員", sheet.Cells[1, 4].Value);
            var names = Enumerable.Range(2, 3).Select(r => sheet.Cells[r, 4].Value).OrderBy(e => e).ToList();
            Assert.Equal(new object[] { "a" + tag, "b" + tag, "c" + tag }, names);
        }

        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        RowButton(page, "b" + tag, "檢視");
        Assert.EndsWith($"/signup/data/{b.SignUpId}/0/1/ContactName", nav.Uri);
        Do(page, () => page.Find(".mud-table-toolbar button").Click());
        page.WaitForAssertion(() => Assert.Matches("/signup/data/[0-9a-f-]{36}$", nav.Uri));

        Do(page, () => page.FindAll("tbody tr").First(e => e.TextContent.Contains("b" + tag)).QuerySelector("button.mud-icon-button").Click());
        dialogs.WaitForAssertion(() => ClickButton(dialogs, "確定"));
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        using var db = _fixture.NewDb();
        Assert.False(db.SignUp.Any(e => e.SignUpKey == b.SignUpKey) || db.SignUpDetail.Any(e => e.SignUpDetailKey == detail.SignUpDetailKey));
    }

    [Fact]
    public async Task Sign_up_data_saves_contact_and_participants_with_charges()
    {
        var tag = Tag();
        var activity = AddActivity("活" + tag);
        var session = AddSession(activity.ActivityKey, "場" + tag);
        var adult = Add(new ActivityCharge { ActivityChargeId = Guid.NewGuid(), ActivityKey = activity.ActivityKey, ActivityChargeName = "成人", SortBy = 10 });
        var child = Add(new ActivityCharge { ActivityChargeId = Guid.NewGuid(), ActivityKey = activity.ActivityKey, ActivityChargeName = "兒童", SortBy = 20 });
        var id = Guid.NewGuid();
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<SignUpData>(ctx, ("Id", id));
        var dialogs = Dialogs(ctx);
        ClickTab(page, "報名人員");
        ClickButton(page, "加入項目");
        dialogs.WaitForAssertion(() => Assert.Contains("請先儲存後再加入項目", dialogs.Markup));
        ClickButton(dialogs, "OK");
        ClickTab(page, "基本資料");

        var select = page.FindComponent<MudSelect<int>>();
        await select.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync(session.ActivitySettingKey));
        var fields = page.FindComponents<MudTextField<string>>();
        string[] values = { "聯絡" + tag, "0911", "台北", tag + "@x.tw" };
        for (int i = 0; i < 4; i++)
        {
            Do(page, () => fields[i].Find("input").Change(values[i]));
        }
        ClickButton(page, "儲存");
        dialogs.WaitForAssertion(() => ClickButton(dialogs, "OK"));
        var saved = _fixture.NewDb().SignUp.Single(e => e.SignUpId == id);
        Assert.Equal((values[0], values[1], values[2], values[3], activity.ActivityKey, session.ActivitySettingKey),
            (saved.ContactName, saved.Phone, saved.Address, saved.EMail, saved.ActivityKey, saved.ActivitySettingKey));

        Add(new SignUpDetail { SignUpDetailId = Guid.NewGuid(), SignUpId = id, SignUpKey = saved.SignUpKey, ActivitySettingKey = session.ActivitySettingKey, SignUpName = "既有" });
        ClickTab(page, "報名人員");
        page.WaitForAssertion(() => Assert.Contains("既有", page.Find("tbody").TextContent));
        ClickButton(page, "加入項目");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        Assert.Contains("成人", page.FindAll("tbody tr").Last().TextContent);
        page.WaitForAssertion(() => Assert.Equal(2, _fixture.NewDb().ActivitySetting.Single(e => e.ActivitySettingKey == session.ActivitySettingKey).SignUpCount));

        Do(page, () => page.FindAll("tbody tr").Last().Click());
        Do(page, () => page.FindAll("tbody tr input")[0].Change("員" + tag));
        Do(page, () => page.FindAll("tbody tr input")[2].Change("A123"));
        var picker = page.FindComponent<MudDatePicker>();
        await picker.InvokeAsync(() => picker.Instance.GoToDate(new DateTime(2000, 5, 6), true));
        var charge = page.FindComponents<MudTd>().First(e => e.HasComponent<MudSelect<int>>()).FindComponent<MudSelect<int>>();
        await charge.InvokeAsync(() => charge.Instance.ValueChanged.InvokeAsync(child.ActivityChargeKey));
        Do(page, () => page.FindAll("tbody tr").First(e => e.QuerySelector("input") != null).QuerySelector("td:last-child button").Click());
        page.WaitForAssertion(() => Assert.Contains("兒童", page.Find("tbody").TextContent));
        Assert.Contains("2000/05/06", page.Find("tbody").TextContent);
        using (var db = _fixture.NewDb())
        {
            var person = db.SignUpDetail.Single(e => e.SignUpName == "員" + tag);
            Assert.Equal(("A123", new DateTime(2000, 5, 6), child.ActivityChargeKey), (person.SignUpPid, person.BirthDay, person.ActivityChargeKey));
        }

        Do(page, () => page.FindAll("tbody tr").First(e => e.TextContent.Contains("員" + tag)).QuerySelector("td[data-label='操作'] button").Click());
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        page.WaitForAssertion(() => Assert.Equal(1, _fixture.NewDb().ActivitySetting.Single(e => e.ActivitySettingKey == session.ActivitySettingKey).SignUpCount));
        Assert.False(_fixture.NewDb().SignUpDetail.Any(e => e.SignUpName == "員" + tag));
    }

    [Fact]
    public async Task Sign_in_list_searches_and_opens_check_in_and_record()
    {
        var tag = Tag();
        var activity = AddActivity("活" + tag);
        var first = AddSession(activity.ActivityKey, "甲簽" + tag);
        AddSession(activity.ActivityKey, "乙簽" + tag);
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<SignIn>(ctx);
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr")));

        await Search(page, "簽" + tag);
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        await Search(page, "甲簽" + tag);
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        Assert.Contains("2026/03/01", page.Find("tbody tr").TextContent);

        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        RowButton(page, "甲簽" + tag, "開始簽到");
        Assert.EndsWith($"/signin/sign/{first.ActivitySettingId}/0/0/", nav.Uri);
        RowButton(page, "甲簽" + tag, "簽到紀錄");
        Assert.EndsWith($"/signin/data/{first.ActivitySettingId}/0/0/", nav.Uri);
    }

    [Fact]
    public async Task Check_in_records_the_round_time_on_the_participant()
    {
        var tag = Tag();
        var session = AddSession(AddActivity("活" + tag).ActivityKey, "場" + tag, signTimes: 2);
        var one = AddDetail(session, "一", "P1" + tag);
        var two = AddDetail(session, "二", "P2" + tag);
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<SignInSign>(ctx, ("Id", session.ActivitySettingId));
        var dialogs = Dialogs(ctx);

        ClickTab(page, $"場{tag} 第2次簽到");
        Do(page, () => page.Find("input").Change("X" + tag));
        ClickButton(page, "簽到");
        dialogs.WaitForAssertion(() => Assert.Contains("簽到失敗", dialogs.Markup));
        ClickButton(dialogs, "OK");
        Do(page, () => page.Find("input").Change("P1" + tag));
        ClickButton(page, "簽到");
        dialogs.WaitForAssertion(() => Assert.Contains("簽到完成", dialogs.Markup));
        Assert.Equal("", page.Find("input").GetAttribute("value") ?? "");
        using var db = _fixture.NewDb();
        var signed = db.SignUpDetail.Single(e => e.SignUpDetailKey == one.SignUpDetailKey);
        Assert.Null(signed.SignUpTime1);
        Assert.True(signed.SignUpTime2 > DateTime.Now.AddMinutes(-1));
        Assert.Null(db.SignUpDetail.Single(e => e.SignUpDetailKey == two.SignUpDetailKey).SignUpTime2);

        // An id that matches no event opens an empty page.
        Assert.Empty(AdminFixture.RenderPage<SignInSign>(ctx, ("Id", Guid.NewGuid())).FindAll(".mud-tab"));
    }

    [Fact]
    public async Task Check_in_record_shows_each_round_and_downloads_the_xlsx()
    {
        var tag = Tag();
        var session = AddSession(AddActivity("活" + tag).ActivityKey, "場" + tag, signTimes: 2);
        AddDetail(session, "王" + tag, "A1" + tag, new DateTime(2026, 3, 1, 9, 30, 0));
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<SignInData>(ctx, ("Id", session.ActivitySettingId));
        page.WaitForAssertion(() => Assert.Contains("王" + tag, page.Find("tbody").TextContent));
        Assert.Equal(new[] { "姓名", "電話", "身分證字號", "第 1 次簽到", "第 2 次簽到" }, page.FindAll("thead th").Select(e => e.TextContent.Trim()));
        Assert.Contains("2026/03/01 09:30:00", page.Find("tbody tr").TextContent);
        var href = page.Find("a[target='_blank']").GetAttribute("href");
        Assert.Equal($"/AdminExport/SignInDataExport?ActivitySettingId={session.ActivitySettingId}", href);

        var client = _fixture.Web.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync(href)).StatusCode);
        var login = await client.PostAsync("/public/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["account"] = "admin", ["password"] = _fixture.Configuration["Admin:Password"], ["returnUrl"] = "/",
        }));
        var request = new HttpRequestMessage(HttpMethod.Get, href);
        request.Headers.Add("Cookie", login.Headers.GetValues("Set-Cookie").First().Split(';')[0]);
        var response = await client.SendAsync(request);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        using var package = new ExcelPackage(await response.Content.ReadAsStreamAsync());
        var sheet = package.Workbook.Worksheets["簽到記錄"];
        Assert.Equal(new object[] { "身分證字號", "姓名", "第1次簽到", "第2次簽到" }, Enumerable.Range(1, 4).Select(c => sheet.Cells[1, c].Value));
        Assert.Equal(new object[] { "A1" + tag, "王" + tag, "2026/03/01 09:30:00", "" }, Enumerable.Range(1, 4).Select(c => sheet.Cells[2, c].Value ?? ""));
    }
}
