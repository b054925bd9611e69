/*
 * Tests that drive the admin pages for cities and their zones, event catalogs, option zones and
 * copywriting through bUnit, against the database the fixture provides. Each test seeds rows whose
 * names carry a random prefix, renders the page next to its own dialog provider, then searches,
 * clicks, edits rows and answers dialogs through the static helpers below, which wait for markup
 * before acting on it. Once the UI steps finish, a fresh context from the fixture reads the
 * database to check what the page wrote. The helpers rely on MudBlazor table markup: the toolbar
 * input searches, the toolbar button adds, body rows hold the entries, and a row's last cell holds
 * the commit button while it is edited.
 */
using System.Globalization;
using BrabeTia.Admin.Apps.Cities;
using BrabeTia.Admin.Apps.CopyWrite;
using BrabeTia.Admin.Apps.Options;
using BrabeTia.Models.Core;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Catalog = BrabeTia.Models.CMS.EventCatalog;
using ZoneEntity = BrabeTia.Models.Customers.Zones;

namespace BrabeTia.Admin.Tests;

/// <summary>
/// The xUnit collection named "db" gives these tests one shared AdminFixture and keeps them from
/// running in parallel with other tests in that collection.
/// </summary>
[Collection("db")]
public class CitiesTests
{
    readonly AdminFixture _fixture;

    public CitiesTests(AdminFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>
    /// Appends the first eight hex digits of a new GUID to the prefix, so searching for the result
    /// matches only this test's rows in the shared database.
    /// </summary>
    static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Writes a city and its zones straight to the database, bypassing the pages, and returns the
    /// saved city.
    /// </summary>
    City AddCity(string name, int sortBy, params string[] zones)
    {
        using var db = _fixture.NewDb();
        var city = new City { CityId = Guid.NewGuid(), CityName = name, SortBy = sortBy, CreatedTime = DateTime.Now, LastUpdateTime = DateTime.Now };
        db.City.Add(city);
        // The city is saved before its zones are built, so they copy CityKey as it stands after
        // that save.
        db.SaveChanges();
        // Zones get SortBy 10, 20, 30 and so on, in the order they are passed.
        var sort = 0;
        foreach (var zone in zones)
        {
            db.Zone.Add(new Zone { ZoneId = Guid.NewGuid(), ZoneName = zone, SortBy = sort += 10, CityId = city.CityId, CityKey = city.CityKey, CreatedTime = DateTime.Now, LastUpdateTime = DateTime.Now });
        }
        db.SaveChanges();
        return city;
    }

    // Finds an element once it is there and clicks it on the renderer's thread, so no render
    // comes in between.
    static Task Click(IRenderedComponent<IComponent> page, Func<IElement> find)
    {
        // Waits until the element exists, then looks it up again on the renderer's thread, because
        // a render in between may have replaced the node first found.
        page.WaitForAssertion(() => Assert.NotNull(find()));
        return page.InvokeAsync(() => find().Click());
    }

    /// <summary>
    /// page.Find throws when nothing matches, so this overload suits selectors that are expected to
    /// match once the page has rendered.
    /// </summary>
    static Task Click(IRenderedComponent<IComponent> page, string selector) => Click(page, () => page.Find(selector));

    // Answers the dialog the page opened (shown by a provider of the test's own).
    static Task Answer(IRenderedComponent<MudDialogProvider> dialogs, string button) =>
        Click(dialogs, () => dialogs.FindAll("button").FirstOrDefault(e => e.TextContent.Trim() == button));

    // Waits for the first load of a server-paged table; the page's queries share one context.
    static void Loaded(IRenderedComponent<IComponent> page) => page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr")));

    /// <summary>
    /// Both the input and the change event are fired with the same text, in one call on the
    /// renderer's thread, and the toolbar input is looked up afresh for each.
    /// </summary>
    static Task Search(IRenderedComponent<IComponent> page, string text) => page.InvokeAsync(() =>
    {
        page.Find(".mud-table-toolbar input").Input(text);
        page.Find(".mud-table-toolbar input").Change(text);
    });

    /// <summary>
    /// Returns null when no row contains the text, which lets tests assert that a row is gone.
    /// </summary>
    static IElement Row(IRenderedComponent<IComponent> page, string text) =>
        page.FindAll("tbody tr").FirstOrDefault(e => e.TextContent.Contains(text));

    /// <summary>
    /// Gives the trimmed text of one cell per body row, in display order, so a test can compare
    /// order as well as content.
    /// </summary>
    static List<string> Column(IRenderedComponent<IComponent> page, int index) =>
        page.FindAll("tbody tr").Select(e => e.QuerySelectorAll("td")[index].TextContent.Trim()).ToList();

    // Clicks a row into edit mode, changes its text inputs in order and commits it. The table does
    // not await the page's commit handler; the page renders a second time once the handler ends.
    static async Task EditRow(IRenderedComponent<IComponent> page, Func<IElement> row, params string[] values)
    {
        // The first click puts the row into edit mode; the inputs appear only after a render,
        // hence the wait.
        await Click(page, row);
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr input.mud-input-root")));
        await page.InvokeAsync(() =>
        {
            var inputs = page.FindAll("tbody tr input.mud-input-root");
            for (var i = 0; i < values.Length; i++)
            {
                // A null value leaves the input at that position unchanged; for example, (null,
                // "909") keeps the name and sets only the second input.
                if (values[i] != null)
                {
                    inputs[i].Change(values[i]);
                }
            }
        });
        // The render count is read before the commit click, so the wait below covers both renders
        // that follow it.
        var renders = page.RenderCount;
        // The row being edited is the one that holds an input; its last cell's button commits the
        // edit.
        await Click(page, () => page.FindAll("tbody tr").First(e => e.QuerySelector("input") != null).QuerySelector("td:last-child button"));
        page.WaitForState(() => page.RenderCount >= renders + 2);
    }

    [Fact]
    public async Task Cities_list_searches_sorts_adds_opens_and_deletes_with_zones()
    {
        var prefix = NewName("市");
        // The cities are added b, a, c, so the list order comes from SortBy (10, 20, 30) rather
        // than from insertion order.
        var b = AddCity(prefix + "b", 20);
        var a = AddCity(prefix + "a", 10, "甲區", "乙區");
        AddCity(prefix + "c", 30);
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<Cities>(ctx);
        Loaded(page);
        var navigation = ctx.Services.GetRequiredService<NavigationManager>();

        await Search(page, prefix);
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "a", prefix + "b", prefix + "c" }, Column(page, 0)));
        // Two clicks on the sort label reverse the order, so the expected list becomes c, b, a.
        await page.Find(".mud-table-sort-label").ClickAsync(new());
        await page.Find(".mud-table-sort-label").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "c", prefix + "b", prefix + "a" }, Column(page, 0)));

        // A row's first button opens the entry; the route carries the list's page and sort state,
        // ending in 0/2/SortBy here.
        await Click(page, () => Row(page, prefix + "a").QuerySelector("button"));
        page.WaitForAssertion(() => Assert.EndsWith($"/cities/data/{a.CityId}/0/2/SortBy", navigation.Uri));
        // The toolbar button opens a new entry under a freshly generated 36-character id.
        await Click(page, ".mud-table-toolbar button");
        page.WaitForAssertion(() => Assert.Matches("/cities/data/[0-9a-f-]{36}$", navigation.Uri));

        // A row's second button deletes it after the confirmation dialog; the checks below expect
        // the city's zones to be removed with it and city b to stay.
        await Click(page, () => Row(page, prefix + "a").QuerySelectorAll("button")[1]);
        await Answer(dialogs, "確定");
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "c", prefix + "b" }, Column(page, 0)));
        using var db = _fixture.NewDb();
        Assert.False(db.City.Any(e => e.CityKey == a.CityKey));
        Assert.False(db.Zone.Any(e => e.CityKey == a.CityKey));
        Assert.True(db.City.Any(e => e.CityKey == b.CityKey));
    }

    [Fact]
    public async Task City_data_creates_a_city_and_adds_edits_searches_and_deletes_its_zones()
    {
        var id = Guid.NewGuid();
        var name = NewName("市");
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        // An id that exists in no row makes the page start with an empty form, and saving then
        // inserts the city under that id.
        var page = AdminFixture.RenderPage<CitiesData>(ctx, ("Id", id));

        page.FindAll("input")[0].Change(name);
        page.Find(".mud-switch input").Change(true);
        await Click(page, () => page.FindAll("button").First(e => e.TextContent.Trim() == "儲存"));
        await Answer(dialogs, "OK");
        using (var db = _fixture.NewDb())
        {
            var city = db.City.Single(e => e.CityId == id);
            Assert.Equal((name, true), (city.CityName, city.IsOutlying));
            // A new city gets SortBy as the highest SortBy of all other cities plus 10; with
            // others at 10, 20 and 30 it gets 40, and with no other city GetValueOrDefault yields
            // 0, so it gets 10.
            Assert.Equal(db.City.Where(e => e.CityId != id).Max(e => (int?)e.SortBy).GetValueOrDefault() + 10, city.SortBy);
        }

        await Click(page, () => page.FindAll(".mud-tab").First(e => e.TextContent == "區域管理"));
        await Click(page, ".mud-table-toolbar button");
        // The added zone is expected as the first body row, so each new row is edited through
        // page.Find("tbody tr").
        await EditRow(page, () => page.Find("tbody tr"), "甲區", "900");
        await Click(page, ".mud-table-toolbar button");
        await EditRow(page, () => page.Find("tbody tr"), "乙區", "901");
        // Null keeps the name 甲區, and only the second input changes, to 909.
        await EditRow(page, () => Row(page, "甲區"), null, "909");

        await Search(page, "乙");
        page.WaitForAssertion(() => Assert.Equal(new[] { "乙區" }, Column(page, 0)));
        // An empty search brings back every zone of the city before 乙區 is deleted.
        await Search(page, "");
        await Click(page, () => Row(page, "乙區").QuerySelector("button"));
        await Answer(dialogs, "是");
        page.WaitForAssertion(() => Assert.Equal(new[] { "甲區" }, Column(page, 0)));
        using (var db = _fixture.NewDb())
        {
            var zone = db.Zone.Single(e => e.CityId == id);
            // The remaining zone must carry the CityKey of the city the page saved, not only its
            // CityId.
            Assert.Equal(("甲區", "909", db.City.Single(e => e.CityId == id).CityKey), (zone.ZoneName, zone.Zip, zone.CityKey));
        }
    }

    [Fact]
    public async Task City_data_refuses_zones_of_an_unsaved_city()
    {
        // This id was never saved, so the zone tab works for a city that has no database row.
        var id = Guid.NewGuid();
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<CitiesData>(ctx, ("Id", id));

        await Click(page, () => page.FindAll(".mud-tab").First(e => e.TextContent == "區域管理"));
        await Click(page, ".mud-table-toolbar button");
        await Click(page, "tbody tr");
        await Click(page, "tbody tr td:last-child button");
        // Committing the new zone row brings up a message dialog instead of a save, and the check
        // below expects no zone for the id.
        dialogs.WaitForAssertion(() => Assert.Contains("請先儲存縣市資料", dialogs.Markup));
        await Answer(dialogs, "OK");
        using var db = _fixture.NewDb();
        Assert.False(db.Zone.Any(e => e.CityId == id));
    }

    [Fact]
    public async Task City_save_shows_the_new_outlying_flag_on_its_zones()
    {
        var city = AddCity(NewName("市"), 10, "甲區");
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<CitiesData>(ctx, ("Id", city.CityId));

        // Only the outlying switch changes; after the save, the zone tab's third column shows 是
        // for the city's single zone.
        page.Find(".mud-switch input").Change(true);
        await Click(page, () => page.FindAll("button").First(e => e.TextContent.Trim() == "儲存"));
        await Answer(dialogs, "OK");
        await Click(page, () => page.FindAll(".mud-tab").First(e => e.TextContent == "區域管理"));
        page.WaitForAssertion(() => Assert.Equal("是", Column(page, 2).Single()));
    }

    [Fact]
    public async Task Event_catalogs_list_search_add_save_and_delete()
    {
        var prefix = NewName("類");
        using (var db = _fixture.NewDb())
        {
            db.EventCatalog.AddRange(new Catalog { EventCatalogName = prefix + "a", Sort = 1 }, new Catalog { EventCatalogName = prefix + "b", Sort = 2 });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<EventCatalog>(ctx);

        await Search(page, prefix);
        // Order() sorts the cell texts, so this check ignores the order the table shows them in.
        Assert.Equal(new[] { prefix + "a", prefix + "b" }, Column(page, 0).Order());
        await Click(page, ".mud-table-toolbar button");
        // Only a name is entered for the new row, yet the check at the end expects Sort 3 for it.
        await EditRow(page, () => page.Find("tbody tr"), prefix + "c");
        await Search(page, prefix + "a");
        // Searching for a narrows the table so that Row finds that row and no other before it is
        // renamed to a2 with Sort 9.
        await EditRow(page, () => Row(page, prefix + "a"), prefix + "a2", "9");
        await Search(page, prefix);
        await Click(page, () => Row(page, prefix + "b").QuerySelector("button"));
        await Answer(dialogs, "是");
        page.WaitForAssertion(() => Assert.Null(Row(page, prefix + "b")));
        using (var db = _fixture.NewDb())
        {
            var rows = db.EventCatalog.Where(e => e.EventCatalogName.StartsWith(prefix)).OrderBy(e => e.EventCatalogName).ToList();
            // Row b must be gone, a renamed with Sort 9, and c stored with Sort 3; Sort is
            // nullable on this entity, hence the int? values.
            Assert.Equal(new[] { (prefix + "a2", (int?)9), (prefix + "c", (int?)3) }, rows.Select(e => (e.EventCatalogName, e.Sort)));
        }
    }

    [Fact]
    public async Task Option_zones_list_search_add_save_and_delete()
    {
        var prefix = NewName("區");
        using (var db = _fixture.NewDb())
        {
            db.Zones.AddRange(new ZoneEntity { ZoneName = prefix + "a", SortBy = 1 }, new ZoneEntity { ZoneName = prefix + "b", SortBy = 2 });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<Zones>(ctx);

        await Search(page, prefix);
        // Same steps as the event catalog test, against the option zones page, whose delete dialog
        // uses 確定 and whose SortBy is a plain int.
        Assert.Equal(new[] { prefix + "a", prefix + "b" }, Column(page, 0).Order());
        await Click(page, ".mud-table-toolbar button");
        await EditRow(page, () => page.Find("tbody tr"), prefix + "c");
        await Search(page, prefix + "a");
        await EditRow(page, () => Row(page, prefix + "a"), prefix + "a2", "9");
        await Search(page, prefix);
        await Click(page, () => Row(page, prefix + "b").QuerySelector("button"));
        await Answer(dialogs, "確定");
        page.WaitForAssertion(() => Assert.Null(Row(page, prefix + "b")));
        using (var db = _fixture.NewDb())
        {
            var rows = db.Zones.Where(e => e.ZoneName.StartsWith(prefix)).OrderBy(e => e.ZoneName).ToList();
            Assert.Equal(new[] { (prefix + "a2", 9), (prefix + "c", 3) }, rows.Select(e => (e.ZoneName, e.SortBy)));
        }
    }

    [Fact]
    public async Task Copywriting_list_shows_the_current_language_and_adds_opens_and_deletes()
    {
        var prefix = NewName("文");
        // Rows are written for the current culture's LCID, and the list is expected to show only
        // that language.
        var lcid = CultureInfo.CurrentCulture.LCID;
        CopyWriting Entry(string name, int sort, int lcid, Guid? user = null) => new()
        {
            CopyWritingId = Guid.NewGuid(), CopyWritingName = prefix + name, SortBy = sort, LCID = lcid, UserinfoId = user, CreatedTime = DateTime.Now, LastUpdateTime = DateTime.Now,
        };
        var a = Entry("a", 20, lcid);
        using (var db = _fixture.NewDb())
        {
            // x has LCID 1033 and y has a UserinfoId; neither appears in the expected list, which
            // holds b (SortBy 10) before a (SortBy 20).
            db.CopyWriting.AddRange(a, Entry("b", 10, lcid), Entry("x", 5, 1033), Entry("y", 5, lcid, Guid.NewGuid()));
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<CopyWrite>(ctx);
        Loaded(page);
        var navigation = ctx.Services.GetRequiredService<NavigationManager>();

        await Search(page, prefix);
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "b", prefix + "a" }, Column(page, 0)));
        await Click(page, () => Row(page, prefix + "a").QuerySelector("button"));
        // With no sort chosen, the route ends with page 0, 0 and an empty sort label.
        page.WaitForAssertion(() => Assert.EndsWith($"/copywrite/data/{a.CopyWritingId}/0/0/", navigation.Uri));
        await Click(page, ".mud-table-toolbar button");
        page.WaitForAssertion(() => Assert.Matches("/copywrite/data/[0-9a-f-]{36}$", navigation.Uri));

        await Click(page, () => Row(page, prefix + "a").QuerySelectorAll("button")[1]);
        await Answer(dialogs, "確定");
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "b" }, Column(page, 0)));
        using var check = _fixture.NewDb();
        Assert.False(check.CopyWriting.Any(e => e.CopyWritingId == a.CopyWritingId));
    }

    [Fact]
    public async Task Copywriting_data_stores_the_editor_content_on_save()
    {
        var id = Guid.NewGuid();
        var name = NewName("文");
        await using var ctx = _fixture.CreateContext();
        // The page reads the editor's content through the TinyMceGetValue JS call for the
        // CopyWritingContent element; this setup makes that call return fixed HTML.
        ctx.JSInterop.Setup<string>("TinyMceGetValue", "CopyWritingContent").SetResult("<p>內容</p>");
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<CopyWriteData>(ctx, ("Id", id));

        // Rendering is expected to call TinyMceLoader and to give the textarea the mceEditor
        // class.
        ctx.JSInterop.VerifyInvoke("TinyMceLoader");
        Assert.Equal("mceEditor", page.Find("textarea#CopyWritingContent").ClassName);
        page.FindAll("input")[0].Change(name);
        page.FindAll("input")[1].Change("7");
        await Click(page, () => page.FindAll("button").First(e => e.TextContent.Trim() == "儲存"));
        await Answer(dialogs, "OK");
        using (var db = _fixture.NewDb())
        {
            var row = db.CopyWriting.Single(e => e.CopyWritingId == id);
            // The stored row must hold the entered name, the HTML returned by the JS call, SortBy
            // 7 and the current culture's LCID.
            Assert.Equal((name, "<p>內容</p>", 7, CultureInfo.CurrentCulture.LCID), (row.CopyWritingName, row.CopyWritingContent, row.SortBy, row.LCID));
        }

        // A second context renders the page again for the same id, to check that it loads the
        // saved name and content back into the form.
        await using var again = _fixture.CreateContext();
        var edit = AdminFixture.RenderPage<CopyWriteData>(again, ("Id", id));
        Assert.Equal(name, edit.FindAll("input")[0].GetAttribute("value"));
        Assert.Equal("<p>內容</p>", edit.Find("textarea").GetAttribute("value"));
    }

    [Fact]
    public async Task Deleting_an_option_row_writes_no_edits_of_other_rows()
    {
        var prefix = NewName("刪");
        using (var db = _fixture.NewDb())
        {
            db.EventCatalog.AddRange(new Catalog { EventCatalogName = prefix + "a", Sort = 1 }, new Catalog { EventCatalogName = prefix + "b", Sort = 2 });
            db.Zones.AddRange(new ZoneEntity { ZoneName = prefix + "a", SortBy = 1 }, new ZoneEntity { ZoneName = prefix + "b", SortBy = 2 });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        // Both option pages are rendered in one context and go through the same steps below, one
        // after the other.
        foreach (var page in new IRenderedComponent<IComponent>[] { AdminFixture.RenderPage<EventCatalog>(ctx), AdminFixture.RenderPage<Zones>(ctx) })
        {
            // An edit left uncommitted on one row, then another row deleted.
            await Click(page, () => Row(page, prefix + "a"));
            // The name change is never committed; the check at the end expects row a to keep its
            // name.
            page.WaitForAssertion(() => page.Find("tbody tr input").Change(prefix + "x"));
            await Click(page, () => Row(page, prefix + "b").QuerySelector("button"));
            // The table keeps its rows while one is edited; the page renders once the delete ends.
            var renders = page.RenderCount;
            // The two pages use different confirmation buttons for a delete.
            await Answer(dialogs, page.Instance is Zones ? "確定" : "是");
            page.WaitForState(() => page.RenderCount > renders);
        }
        using var check = _fixture.NewDb();
        // Only a is left on each page, still under its original name.
        Assert.Equal(new[] { prefix + "a" }, check.EventCatalog.Where(e => e.EventCatalogName.StartsWith(prefix)).Select(e => e.EventCatalogName));
        Assert.Equal(new[] { prefix + "a" }, check.Zones.Where(e => e.ZoneName.StartsWith(prefix)).Select(e => e.ZoneName));
    }

    [Fact]
    public async Task Option_zones_search_takes_unnamed_rows_and_a_new_term_from_all_zones()
    {
        var prefix = NewName("找");
        using (var db = _fixture.NewDb())
        {
            db.Zones.AddRange(new ZoneEntity { ZoneName = prefix + "ab", SortBy = 1 }, new ZoneEntity { ZoneName = prefix + "ac", SortBy = 2 });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<Zones>(ctx);

        // Adding a row first leaves an unnamed row in the table while searching.
        await Click(page, ".mud-table-toolbar button");
        await Search(page, prefix + "ab");
        // The search results are read right after each search, without waiting; the unnamed row is
        // not among them.
        Assert.Equal(new[] { prefix + "ab" }, Column(page, 0));
        await Search(page, prefix + "ac");
        // The second term finds ac although the first search had left only ab, so each search is
        // expected to run against all zones.
        Assert.Equal(new[] { prefix + "ac" }, Column(page, 0));
    }

    [Fact]
    public async Task List_pages_open_entries_with_the_page_the_user_is_on_and_open_on_the_route_page()
    {
        var prefix = NewName("頁");
        for (var i = 0; i < 11; i++)
        {
            // SortBy from -1000 to -990 puts these eleven cities at the start of the whole list,
            // unless other cities sort lower; with ten rows a page, prefix00 to prefix09 fill the
            // first page and prefix10 starts the second.
            AddCity(prefix + i.ToString("00"), -1000 + i);
        }
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<Cities>(ctx);
        Loaded(page);
        await Search(page, prefix);
        page.WaitForAssertion(() => Assert.Equal(10, page.FindAll("tbody tr").Count));
        AdminFixture.WaitForTables(page);

        await Click(page, "button[aria-label='Next page']");
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "10" }, Column(page, 0)));
        await Click(page, "tbody tr button");
        // The entry opened from the second page carries page 1 in its route.
        page.WaitForAssertion(() => Assert.Contains("/1/", ctx.Services.GetRequiredService<NavigationManager>().Uri));

        // 返回 leads to /cities/1/0/: the whole list, sorted first, on its second page.
        var back = AdminFixture.RenderPage<Cities>(ctx, ("CurrentPage", 1), ("SoryType", 0), ("SortLabel", ""));
        back.WaitForAssertion(() => Assert.Equal(prefix + "10", Column(back, 0).FirstOrDefault()));
        AdminFixture.WaitForTables(back);
    }
}
