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
}
