using System.Globalization;
using BrabeTia.Admin.Apps.Cities;
using BrabeTia.Admin.Apps.CopyWrite;
using BrabeTia.Admin.Apps.Options;
using BrabeTia.Models.CMS;
using BrabeTia.Models.Core;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using ZoneEntity = BrabeTia.Models.Customers.Zones;

namespace BrabeTia.Admin.Tests;

[Collection("db")]
public class CitiesTests
{
    readonly AdminFixture _fixture;

    public CitiesTests(AdminFixture fixture)
    {
        _fixture = fixture;
    }

    static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    City AddCity(string name, int sortBy, params string[] zones)
    {
        using var db = _fixture.NewDb();
        var city = new City { CityId = Guid.NewGuid(), CityName = name, SortBy = sortBy, CreatedTime = DateTime.Now, LastUpdateTime = DateTime.Now };
        db.City.Add(city);
        db.SaveChanges();
        var sort = 0;
        foreach (var zone in zones)
        {
            db.Zone.Add(new Zone { ZoneId = Guid.NewGuid(), ZoneName = zone, SortBy = sort += 10, CityId = city.CityId, CityKey = city.CityKey, CreatedTime = DateTime.Now, LastUpdateTime = DateTime.Now });
        }
        db.SaveChanges();
        return city;
    }

    // The dialogs of the page, shown by a provider of their own.
    static void Answer(BunitContext ctx, IRenderedComponent<MudDialogProvider> dialogs, string button)
    {
        dialogs.WaitForAssertion(() => Assert.Contains(dialogs.FindAll("button"), e => e.TextContent.Trim() == button));
        dialogs.FindAll("button").First(e => e.TextContent.Trim() == button).Click();
    }

    static void Search(IRenderedComponent<IComponent> page, string text)
    {
        page.Find(".mud-table-toolbar input").Input(text);
        page.Find(".mud-table-toolbar input").Change(text);
    }

    static List<string> Column(IRenderedComponent<IComponent> page, int index) =>
        page.FindAll("tbody tr").Select(e => e.QuerySelectorAll("td")[index].TextContent.Trim()).ToList();

    [Fact]
    public async Task Cities_list_searches_sorts_adds_opens_and_deletes_with_zones()
    {
        var prefix = NewName("市");
        var b = AddCity(prefix + "b", 20);
        var a = AddCity(prefix + "a", 10, "甲區", "乙區");
        AddCity(prefix + "c", 30);
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<Cities>(ctx);

        Search(page, prefix);
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "a", prefix + "b", prefix + "c" }, Column(page, 0)));
        await page.Find(".mud-table-sort-label").ClickAsync(new());
        await page.Find(".mud-table-sort-label").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "c", prefix + "b", prefix + "a" }, Column(page, 0)));

        var navigation = ctx.Services.GetRequiredService<NavigationManager>();
        page.FindAll("tbody tr").Last().QuerySelector("td:last-child button").Click();
        Assert.EndsWith($"/cities/data/{a.CityId}/0/2/SortBy", navigation.Uri);
        page.Find(".mud-table-toolbar button").Click();
        page.WaitForAssertion(() => Assert.Matches("/cities/data/[0-9a-f-]{36}$", navigation.Uri));

        page.FindAll("tbody tr").Last().QuerySelectorAll("td:last-child button")[1].Click();
        Answer(ctx, dialogs, "確定");
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "c", prefix + "b" }, Column(page, 0)));
        using var db = _fixture.NewDb();
        Assert.False(db.City.Any(e => e.CityKey == a.CityKey));
        Assert.False(db.Zone.Any(e => e.CityKey == a.CityKey));
        Assert.True(db.City.Any(e => e.CityKey == b.CityKey));
    }

    static AngleSharp.Dom.IElement Row(IRenderedComponent<IComponent> page, string text) =>
        page.FindAll("tbody tr").First(e => e.TextContent.Contains(text));

    // Clicks a row into edit mode, changes its text inputs in order and commits it.
    static void EditRow(IRenderedComponent<IComponent> page, int row, params string[] values)
    {
        page.FindAll("tbody tr")[row].Click();
        var inputs = page.FindAll("tbody tr")[row].QuerySelectorAll("input.mud-input-root").ToList();
        for (var i = 0; i < values.Length; i++)
        {
            if (values[i] != null)
            {
                inputs[i].Change(values[i]);
            }
        }
        page.FindAll("tbody tr")[row].QuerySelector("td:last-child button").Click();
    }

    [Fact]
    public async Task City_data_creates_a_city_and_adds_edits_searches_and_deletes_its_zones()
    {
        var id = Guid.NewGuid();
        var name = NewName("市");
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<CitiesData>(ctx, ("Id", id));

        page.FindAll("input")[0].Change(name);
        page.Find(".mud-switch input").Change(true);
        page.FindAll("button").First(e => e.TextContent.Trim() == "儲存").Click();
        Answer(ctx, dialogs, "OK");
        using (var db = _fixture.NewDb())
        {
            var city = db.City.Single(e => e.CityId == id);
            Assert.Equal((name, true), (city.CityName, city.IsOutlying));
            Assert.Equal(db.City.Where(e => e.CityId != id).Max(e => (int?)e.SortBy).GetValueOrDefault() + 10, city.SortBy);
        }

        page.FindAll(".mud-tab").First(e => e.TextContent == "區域管理").Click();
        page.Find(".mud-table-toolbar button").Click();
        EditRow(page, 0, "甲區", "900");
        page.Find(".mud-table-toolbar button").Click();
        EditRow(page, 0, "乙區", "901");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        EditRow(page, page.FindAll("tbody tr").ToList().FindIndex(e => e.TextContent.Contains("甲區")), null, "909");

        Search(page, "乙");
        page.WaitForAssertion(() => Assert.Equal(new[] { "乙區" }, Column(page, 0)));
        Search(page, "");
        Row(page, "乙區").QuerySelector("button").Click();
        Answer(ctx, dialogs, "是");
        page.WaitForAssertion(() => Assert.Equal(new[] { "甲區" }, Column(page, 0)));
        using (var db = _fixture.NewDb())
        {
            var zone = db.Zone.Single(e => e.CityId == id);
            Assert.Equal(("甲區", "909", db.City.Single(e => e.CityId == id).CityKey), (zone.ZoneName, zone.Zip, zone.CityKey));
        }
    }

    [Fact]
    public async Task City_data_refuses_zones_of_an_unsaved_city()
    {
        var id = Guid.NewGuid();
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<CitiesData>(ctx, ("Id", id));

        page.FindAll(".mud-tab").First(e => e.TextContent == "區域管理").Click();
        page.Find(".mud-table-toolbar button").Click();
        EditRow(page, 0, "甲區");
        dialogs.WaitForAssertion(() => Assert.Contains("請先儲存縣市資料", dialogs.Markup));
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

        page.Find(".mud-switch input").Change(true);
        page.FindAll("button").First(e => e.TextContent.Trim() == "儲存").Click();
        Answer(ctx, dialogs, "OK");
        page.FindAll(".mud-tab").First(e => e.TextContent == "區域管理").Click();
        page.WaitForAssertion(() => Assert.Equal("是", Column(page, 2).Single()));
    }
}
