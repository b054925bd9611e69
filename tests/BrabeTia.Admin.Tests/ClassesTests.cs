/*
 * Exercises the admin pages for product categories, their spec names and product tags by rendering
 * them with bUnit against the shared test database. Each test seeds rows through a short-lived
 * context from the fixture and renders a page in a fresh bUnit context. It then drives the page by
 * firing input, change and click events on found elements and reads the database again through a
 * new context to check what the page stored. Seeded names carry a random suffix from NewName, so
 * tests sharing the "db" collection can search for their own rows alone. Render also hands back a
 * host component, and message boxes and confirm dialogs are looked for in that host's markup.
 */
using System.Globalization;
using BrabeTia.Admin.Apps.Prodocts;
using BrabeTia.Common;
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using ProductClassEntity = BrabeTia.Models.Products.ProductClass;
using SpecEntity = BrabeTia.Models.Products.Spec;
using TagEntity = BrabeTia.Models.Products.ProductTag;

namespace BrabeTia.Admin.Tests;

/// <summary>Categories, their spec names and the product tags, through their pages.</summary>
[Collection("db")]
public class ClassesTests
{
    /// <summary>
    /// Shared by every test class in the xUnit "db" collection; hands out database contexts and
    /// bUnit contexts.
    /// </summary>
    readonly AdminFixture _fixture;

    public ClassesTests(AdminFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>
    /// Appends the first eight of the 32 hex digits of a new Guid in "N" format, so NewName("類")
    /// gives something like "類3f9a0c12", unique enough to search by.
    /// </summary>
    static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Saves the category through its own context and returns the entity; AddSpec later reads its
    /// ProductClassKey.
    /// </summary>
    ProductClassEntity AddClass(string name, Guid? parent = null, int sortBy = 10, Guid? id = null)
    {
        using var db = _fixture.NewDb();
        var data = new ProductClassEntity
        {
            ProductClassId = id ?? Guid.NewGuid(), ProductClassName = name, ParaentId = parent ?? Guid.Empty, SortBy = sortBy,
            IsActive = true, LCID = CultureInfo.CurrentCulture.LCID, SectionTag = "0", CreatedTime = DateTime.Now, LastUpdateTime = DateTime.Now,
        };
        db.ProductClass.Add(data);
        db.SaveChanges();
        return data;
    }

    /// <summary>
    /// Deconstructs the fixture's out parameter into a tuple so callers can write var (page, host)
    /// = Render&lt;T&gt;(...).
    /// </summary>
    static (IRenderedComponent<T> Page, IRenderedComponent<IComponent> Host) Render<T>(BunitContext ctx, params (string Name, object Value)[] parameters) where T : IComponent
        => (AdminFixture.RenderPage<T>(ctx, out var host, parameters), host);

    static void Search(IRenderedComponent<IComponent> page, string text)
    {
        // The category table's first load would otherwise land after the search's load.
        if (page.Instance is Apps.Prodocts.ProductClass)
        {
            page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr")));
        }
        // Both the input and the change event are raised with the same text, as a user typing and
        // then leaving the field would.
        var input = page.Find(".mud-table-toolbar input");
        input.Input(text);
        input.Change(text);
    }

    /// <summary>
    /// Single throws when no label or more than one label starts with the given text, so each label
    /// used here must be a unique prefix.
    /// </summary>
    static IRenderedComponent<MudTextField<string>> Field(IRenderedComponent<IComponent> page, string label)
        => page.FindComponents<MudTextField<string>>().Single(e => e.Instance.Label.StartsWith(label));

    [Fact]
    public async Task ProductClass_lists_one_level_with_search_sort_and_pager()
    {
        // One top category and two children under it; the children's SortBy of 20 and 30 puts B子
        // ahead of A子, the reverse of name order.
        var token = NewName("類");
        var top = AddClass(token + "頂");
        AddClass(token + "B子", top.ProductClassId, 20);
        AddClass(token + "A子", top.ProductClassId, 30);
        await using var ctx = _fixture.CreateContext();

        var (page, _) = Render<Apps.Prodocts.ProductClass>(ctx);
        Search(page, token);
        // The token matches all three rows, but only the top one is listed, because the page shows
        // a single level.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        // Each row links to the listing of its own children.
        Assert.Equal($"/productclass/{top.ProductClassId}", page.Find("tbody tr a").GetAttribute("href"));

        // Passing ParaentId as a route value lists that category's children, with the parent's
        // name in the heading.
        var (children, _) = Render<Apps.Prodocts.ProductClass>(ctx, ("ParaentId", top.ProductClassId.ToString()));
        Assert.Contains(top.ProductClassName, children.Find("h6").TextContent);
        Search(children, token);
        // B子 comes first because of SortBy 20 against 30, not because of the name.
        children.WaitForAssertion(() => Assert.Equal(new[] { token + "B子", token + "A子" }, children.FindAll("tbody tr td:nth-child(2)").Select(e => e.TextContent)));
        Assert.Contains("1-2", children.Find(".mud-table-page-number-information").TextContent);

        // After the first sort label is clicked, the order flips to A子 then B子.
        children.FindAll(".mud-table-sort-label")[0].Click();
        children.WaitForAssertion(() => Assert.Equal(new[] { token + "A子", token + "B子" }, children.FindAll("tbody tr td:nth-child(2)").Select(e => e.TextContent)));
    }

    [Fact]
    public async Task ProductClassData_stores_a_new_category_on_save()
    {
        // A parent to pick and a banner to link, both saved before the page loads so that its
        // pickers can list them.
        var parent = AddClass(NewName("父"));
        var banner = new Banner { BannerId = Guid.NewGuid(), BannerName = NewName("橫幅") };
        using (var db = _fixture.NewDb())
        {
            db.Banner.Add(banner);
            db.SaveChanges();
        }
        var id = Guid.NewGuid();
        var name = NewName("新分類");
        await using var ctx = _fixture.CreateContext();
        // The page reads the editor content through the TinyMceGetValue JS call, so bUnit's
        // interop returns this HTML, which must end up in ProductClassContentString.
        ctx.JSInterop.Setup<string>("TinyMceGetValue", "ProductClassContentString").SetResult("<p>內容</p>");
        var (page, host) = Render<ProductClassData>(ctx, ("Id", id));

        Field(page, "分類名稱").Find("input").Change(name);
        // Entering the category name also fills the SEO title; the save below shows the name
        // copied into the meta title, keyword and OG title.
        Assert.Equal(name, Field(page, "SEO標題").Instance.Value);
        Field(page, "網址分類名稱").Find("input").Change("newclass");
        // The sort value is the only integer text field on the page.
        page.FindComponents<MudTextField<int>>().Single().Find("input").Change("55");
        page.Find(".mud-switch input").Change(true);
        // The parent is chosen by clicking the dropdown item whose data-val holds its id.
        page.Find($".dropdown-item[data-val='{parent.ProductClassId}']").Click();
        var section = page.FindComponents<MudSelect<string>>().Single();
        // Setting the section select to "Banner" makes a second select, labelled "Banner", appear;
        // that is why the selects are looked up again.
        await page.InvokeAsync(() => section.Instance.ValueChanged.InvokeAsync("Banner"));
        var bannerSelect = page.FindComponents<MudSelect<string>>().Single(e => e.Instance.Label == "Banner");
        await page.InvokeAsync(() => bannerSelect.Instance.ValueChanged.InvokeAsync(banner.BannerId.ToString()));
        Field(page, "SEO描述").Find("input").Change("描述");
        page.FindAll("button").Single(e => e.TextContent.Trim() == "儲存").Click();

        // The save ends with a message containing "完成" in the host.
        host.WaitForAssertion(() => Assert.Contains("完成", host.Markup));
        using var check = _fixture.NewDb();
        var saved = check.ProductClass.AsNoTracking().Single(e => e.ProductClassId == id);
        Assert.Equal((name, name, name, "newclass", 55, true), (saved.ProductClassMetaTitle, saved.ProductClassMetaKeyWord, saved.ProductClassMetaOGTitle, saved.ProductUrlClassName, saved.SortBy, saved.IsActive));
        Assert.Equal((parent.ProductClassId, "Banner", banner.BannerId, "<p>內容</p>", "描述"), (saved.ParaentId.Value, saved.SectionTag, saved.BannerId.Value, saved.ProductClassContentString, saved.ProductClassMetaDesc));
        // LCID is not entered on the page; it comes from the current culture.
        Assert.Equal(CultureInfo.CurrentCulture.LCID, saved.LCID);
    }

    [Fact]
    public async Task ProductClass_deletes_a_category_after_the_confirm()
    {
        var token = NewName("刪");
        var data = AddClass(token);
        using (var db = _fixture.NewDb())
        {
            // This link points to a random category, not to the one being deleted, so it does not
            // block the delete.
            db.ProductToClass.Add(new ProductToClass { ProductId = Guid.NewGuid(), ProductClassId = Guid.NewGuid() });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var (page, host) = Render<Apps.Prodocts.ProductClass>(ctx);
        Search(page, token);
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));

        page.Find("tbody tr button.mud-icon-button").Click();
        // The confirm dialog opens asynchronously, so the click is retried until the "確定" button
        // exists.
        host.WaitForAssertion(() => host.FindAll("button").Single(e => e.TextContent.Trim() == "確定").Click());

        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody tr")));
        using var check = _fixture.NewDb();
        Assert.False(check.ProductClass.Any(e => e.ProductClassId == data.ProductClassId));
    }

    [Fact]
    public async Task ProductClass_refuses_to_delete_the_default_a_parent_or_a_used_category()
    {
        var token = NewName("留");
        var parent = AddClass(token + "父");
        // A child makes the parent undeletable, and the ProductToClass link below does the same
        // for the used category.
        AddClass(NewName("子"), parent.ProductClassId);
        var used = AddClass(token + "用");
        using (var db = _fixture.NewDb())
        {
            db.ProductToClass.Add(new ProductToClass { ProductId = Guid.NewGuid(), ProductClassId = used.ProductClassId });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var (page, host) = Render<Apps.Prodocts.ProductClass>(ctx);

        Search(page, "預設分類");
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        // The default category row gets no delete icon button at all.
        Assert.Empty(page.FindAll("tbody tr button.mud-icon-button"));

        Search(page, token + "父");
        page.WaitForAssertion(() => Assert.Contains(token + "父", page.Find("tbody tr").TextContent));
        page.Find("tbody tr button.mud-icon-button").Click();
        host.WaitForAssertion(() => Assert.Contains("底下尚有分類，不可刪除", host.Markup));
        // The message box is dismissed so that the next search and click are not covered by it.
        host.FindAll("button").Single(e => e.TextContent.Trim() == "OK").Click();

        Search(page, token + "用");
        page.WaitForAssertion(() => Assert.Contains(token + "用", page.Find("tbody tr").TextContent));
        page.Find("tbody tr button.mud-icon-button").Click();
        host.WaitForAssertion(() => Assert.Contains("底下尚有項目，不可刪除", host.Markup));

        using var check = _fixture.NewDb();
        // Both refused categories are still stored.
        Assert.Equal(2, check.ProductClass.Count(e => e.ProductClassId == parent.ProductClassId || e.ProductClassId == used.ProductClassId));
    }

    [Fact]
    public async Task ProductClass_copies_ticked_categories_to_another_language()
    {
        var token = NewName("複");
        var data = AddClass(token);
        await using var ctx = _fixture.CreateContext();
        var (page, host) = Render<Apps.Prodocts.ProductClass>(ctx);
        Search(page, token);
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));

        page.Find("tbody tr input.mud-checkbox-input").Change(true);
        // The copy button is waited for after the row is ticked, then clicked.
        page.WaitForAssertion(() => page.FindAll("button").Single(e => e.TextContent.Trim() == "複製").Click());
        host.WaitForElement(".mud-dialog");
        var culture = host.FindComponent<MudSelect<string>>();
        await host.InvokeAsync(() => culture.Instance.ValueChanged.InvokeAsync("en-US"));
        host.FindAll(".mud-dialog button").Single(e => e.TextContent.Trim() == "確定").Click();
        // The message counts the copied categories, here the one ticked row.
        host.WaitForAssertion(() => Assert.Contains("已複製 1 筆分類", host.Markup));
        host.FindAll("button").Single(e => e.TextContent.Trim() == "OK").Click();

        // The copy keeps the name, so the same search now lists two rows.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        using var check = _fixture.NewDb();
        var copy = check.ProductClass.AsNoTracking().Single(e => e.ProductClassName == token && e.ProductClassId != data.ProductClassId);
        // 1033 is the LCID of en-US, the culture chosen in the dialog.
        Assert.Equal((1033, Guid.Empty), (copy.LCID, copy.ParaentId.Value));
    }

    SpecEntity AddSpec(ProductClassEntity data, string name)
    {
        using var db = _fixture.NewDb();
        // The spec is tied to its category by both ProductClassKey and ProductClassId.
        var spec = new SpecEntity { SpecId = Guid.NewGuid(), SpecName = name, ProductClassKey = data.ProductClassKey, ProductClassId = data.ProductClassId, CreatedTime = DateTime.Now.AddDays(-1) };
        db.Spec.Add(spec);
        db.SaveChanges();
        return spec;
    }

    TagEntity AddTag(string name, int? lcid = null)
    {
        using var db = _fixture.NewDb();
        // With no lcid given, the tag gets the current culture's LCID, the language the tag page
        // lists.
        var tag = new TagEntity { ProductTagName = name, LCID = lcid ?? CultureInfo.CurrentCulture.LCID };
        db.ProductTag.Add(tag);
        db.SaveChanges();
        return tag;
    }

    /// <summary>Clicks the row to edit it, types the name and commits the edit.</summary>
    static void EditRow(IRenderedComponent<IComponent> page, string oldName, string newName)
    {
        // Retried until exactly one row trims to the given text; clicking that row opens it for
        // editing.
        page.WaitForAssertion(() => page.FindAll("tbody tr").Single(e => e.TextContent.Trim() == oldName).Click());
        page.Find("tbody tr input").Change(newName);
        page.Find("tbody tr td:last-child button").Click();
    }

    /// <summary>
    /// Clicks the row's first button, then the confirm button, whose text differs by page: "是" for
    /// specs and "確定" for tags.
    /// </summary>
    static void DeleteRow(IRenderedComponent<IComponent> page, IRenderedComponent<IComponent> host, string name, string yes)
    {
        page.FindAll("tbody tr").Single(e => e.TextContent.Trim() == name).QuerySelector("button").Click();
        host.WaitForAssertion(() => host.FindAll(".mud-dialog button").Single(e => e.TextContent.Trim() == yes).Click());
    }

    [Fact]
    public async Task Spec_lists_adds_renames_and_deletes_the_spec_names_of_a_category()
    {
        var data = AddClass(NewName("規"));
        var old = AddSpec(data, NewName("顏色"));
        // A spec of another category, which must not be listed here and must survive the delete.
        var other = AddSpec(AddClass(NewName("別")), NewName("尺寸"));
        var added = NewName("材質");
        var renamed = NewName("色");
        await using var ctx = _fixture.CreateContext();
        var (page, _) = Render<Apps.Prodocts.Spec>(ctx, ("productclasskey", data.ProductClassKey));
        Assert.Equal(old.SpecName, page.Find("tbody tr").TextContent.Trim());

        // The toolbar button adds a new row to edit.
        page.Find(".mud-table-toolbar button").Click();
        EditRow(page, "", added);
        // The new spec is stored under the page's category, with the id taken from the key passed
        // in.
        page.WaitForAssertion(() => Assert.Equal(data.ProductClassId, _fixture.NewDb().Spec.Single(e => e.SpecName == added && e.ProductClassKey == data.ProductClassKey).ProductClassId));

        // A fresh render lists the stored rows.
        var (again, host) = Render<Apps.Prodocts.Spec>(ctx, ("productclasskey", data.ProductClassKey));
        EditRow(again, old.SpecName, renamed);
        again.WaitForAssertion(() => Assert.Equal(renamed, _fixture.NewDb().Spec.Single(e => e.SpecKey == old.SpecKey).SpecName));
        DeleteRow(again, host, renamed, "是");
        // After the rename and delete, the added spec is the first row left.
        again.WaitForAssertion(() => Assert.Equal(added, again.Find("tbody tr").TextContent.Trim()));
        using var check = _fixture.NewDb();
        Assert.False(check.Spec.Any(e => e.SpecKey == old.SpecKey));
        Assert.True(check.Spec.Any(e => e.SpecKey == other.SpecKey));
    }

    [Fact]
    public async Task ProductTag_lists_adds_renames_and_deletes_the_tags_of_the_language()
    {
        var tag = AddTag(NewName("標籤"));
        // Stored under LCID 1041, another language, so the list below is expected to leave it out.
        var foreign = AddTag(NewName("tag"), 1041);
        var added = NewName("新標籤");
        var renamed = NewName("改名");
        await using var ctx = _fixture.CreateContext();
        var (page, _) = Render<Apps.Prodocts.ProductTag>(ctx);
        Assert.Contains(page.FindAll("tbody tr"), e => e.TextContent.Trim() == tag.ProductTagName);
        Assert.DoesNotContain(page.FindAll("tbody tr"), e => e.TextContent.Trim() == foreign.ProductTagName);

        page.Find(".mud-table-toolbar button").Click();
        EditRow(page, "", added);
        // A tag added on the page gets the current culture's LCID.
        page.WaitForAssertion(() => Assert.Equal(CultureInfo.CurrentCulture.LCID, _fixture.NewDb().ProductTag.Single(e => e.ProductTagName == added).LCID));

        var (again, host) = Render<Apps.Prodocts.ProductTag>(ctx);
        EditRow(again, tag.ProductTagName, renamed);
        again.WaitForAssertion(() => Assert.Equal(renamed, _fixture.NewDb().ProductTag.Single(e => e.ProductTagKey == tag.ProductTagKey).ProductTagName));
        DeleteRow(again, host, renamed, "確定");
        again.WaitForAssertion(() => Assert.DoesNotContain(again.FindAll("tbody tr"), e => e.TextContent.Trim() == renamed));
        Assert.False(_fixture.NewDb().ProductTag.Any(e => e.ProductTagKey == tag.ProductTagKey));
    }

    [Fact]
    public async Task Spec_and_ProductTag_search_each_term_in_the_whole_list()
    {
        var data = AddClass(NewName("搜"));
        var red = AddSpec(data, NewName("紅"));
        var blue = AddSpec(data, NewName("藍"));
        var first = AddTag(NewName("甲"));
        var second = AddTag(NewName("乙"));
        await using var ctx = _fixture.CreateContext();
        var (spec, _) = Render<Apps.Prodocts.Spec>(ctx, ("productclasskey", data.ProductClassKey));
        var (tags, _) = Render<Apps.Prodocts.ProductTag>(ctx);

        // The same check runs on both pages; Search's wait for a loaded table applies only to the
        // category page.
        foreach (var (page, names) in new (IRenderedComponent<IComponent>, string[])[] { (spec, new[] { red.SpecName, blue.SpecName }), (tags, new[] { first.ProductTagName, second.ProductTagName }) })
        {
            foreach (var name in names)
            {
                Search(page, name);
                // Each search leaves exactly one row, whose text is the searched name.
                page.WaitForAssertion(() => Assert.Equal(name, Assert.Single(page.FindAll("tbody tr")).TextContent.Trim()));
            }
        }
    }
}
