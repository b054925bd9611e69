/*
 * Exercises the admin pages for product bundles (product groups), the product banner list and the
 * category picker dialog by rendering them with bUnit on the shared test database. Each test seeds
 * categories, products, bundles or images through short-lived fixture contexts and renders a
 * MudDialogProvider next to the page, because message boxes and confirms appear there. The tests
 * answer them with Answer, which waits for the dialog to close. Tab switches the bundle page's
 * tabs and waits for the tab to become active and its tables to load. After each step a new
 * database context checks what was stored, and the bundle page is often rendered again to check
 * that stored values come back.
 */
using System.Globalization;
using BootstrapBlazor.Components;
using BrabeTia.Admin.Apps;
using BrabeTia.Admin.Apps.Prodocts;
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using ProductClass = BrabeTia.Models.Products.ProductClass;

namespace BrabeTia.Admin.Tests;

/// <summary>
/// Bundle list, bundle editing tabs, the product banner page and the category picker, each driven
/// through the rendered markup.
/// </summary>
[Collection("db")]
public class CombintTests
{
    readonly AdminFixture _fixture;

    public CombintTests(AdminFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>
    /// Seeded rows use the current culture's LCID, the language the pages work in.
    /// </summary>
    static int Lcid => CultureInfo.CurrentCulture.LCID;

    static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    ProductClass AddClass()
    {
        using var db = _fixture.NewDb();
        var data = new ProductClass { ProductClassId = Guid.NewGuid(), ProductClassName = NewName("類"), LCID = Lcid, IsActive = true };
        db.ProductClass.Add(data);
        db.SaveChanges();
        return data;
    }

    Product AddProduct(ProductClass cls)
    {
        using var db = _fixture.NewDb();
        // SugesstPrice 250 reappears as the CostPrice of a bundle item made from this product.
        var data = new Product { ProductId = Guid.NewGuid(), ProductNo = NewName("P"), ProductName = NewName("品"), LCID = Lcid, SugesstPrice = 250 };
        db.Product.Add(data);
        db.ProductToClass.Add(new ProductToClass { ProductId = data.ProductId, ProductClassId = cls.ProductClassId });
        db.SaveChanges();
        return data;
    }

    ProductGroup AddBundle(ProductClass cls, string name, bool active = true)
    {
        using var db = _fixture.NewDb();
        // Each bundle is linked to one category through ProductGroupToClass, which the list's
        // ClassId filter works on.
        var data = new ProductGroup { ProductGroupId = Guid.NewGuid(), ProductGroupNo = NewName("G"), ProductGroupName = name, IsActive = active, LCID = Lcid, SortBy = 10 };
        db.ProductGroup.Add(data);
        db.ProductGroupToClass.Add(new ProductGroupToClass { ProductGroupId = data.ProductGroupId, ProductClassId = cls.ProductClassId });
        db.SaveChanges();
        return data;
    }

    ResourceImagesFiles AddImage()
    {
        using var db = _fixture.NewDb();
        var data = new ResourceImagesFiles { ResourceImagesFilesId = Guid.NewGuid(), Title = NewName("圖"), LoadPath = "/uploads/images/x.png", PureLoadPath = "/uploads/images/", PureFileName = "x", Extenstion = "png", CreatedTime = DateTime.Now.AddYears(1) };
        db.ResourceImagesFiles.Add(data);
        db.SaveChanges();
        return data;
    }

    static void Answer(IRenderedComponent<MudDialogProvider> dialogs, string button)
    {
        // The button is waited for before clicking, and the dialog must be gone afterwards so that
        // later lookups do not find the closing dialog.
        dialogs.WaitForAssertion(() => Assert.Contains(dialogs.FindAll("button"), e => e.TextContent.Trim() == button));
        dialogs.FindAll("button").First(e => e.TextContent.Trim() == button).Click();
        dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindAll(".mud-dialog")));
    }

    static void Type<T>(IRenderedComponent<T> page, string label, string value) where T : IComponent
    {
        // Matches the label text exactly and takes the control's input or textarea; it is a local
        // function so that each event finds the element again.
        AngleSharp.Dom.IElement Input() => page.FindAll(".mud-input-control").First(e => e.QuerySelector("label")?.TextContent == label).QuerySelector("input, textarea");
        Input().Input(value);
        Input().Change(value);
    }

    static void Tab<T>(IRenderedComponent<T> page, string text) where T : IComponent
    {
        page.FindAll(".mud-tab").First(e => e.TextContent.Trim() == text).Click();
        // Waits for the tab to be marked active, then for its tables to load, before the caller
        // looks at its contents.
        page.WaitForAssertion(() => Assert.Contains("mud-tab-active", page.FindAll(".mud-tab").First(e => e.TextContent.Trim() == text).ClassName));
        AdminFixture.WaitForTables(page);
    }

    static List<string> Rows<T>(IRenderedComponent<T> page) where T : IComponent
        => page.FindAll("tbody tr").Select(e => e.TextContent).ToList();

    [Fact]
    public async Task List_filters_by_class_active_and_name_then_toggles_copies_and_deletes()
    {
        var cls = AddClass();
        var on = AddBundle(cls, NewName("甲"));
        var off = AddBundle(cls, NewName("乙"), active: false);
        AddBundle(AddClass(), NewName("丙"));
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<ProductCombint>(ctx, ("ClassId", cls.ProductClassId.ToString()));

        // Only the two bundles of the chosen category are listed; the third bundle belongs to
        // another category.
        page.WaitForAssertion(() => Assert.Equal(2, Rows(page).Count));
        // Ticking the toolbar checkbox leaves only the active bundle.
        page.Find(".mud-table-toolbar .mud-checkbox input").Change(true);
        page.WaitForAssertion(() => Assert.Contains(on.ProductGroupName, Assert.Single(Rows(page))));
        page.Find(".mud-table-toolbar .mud-checkbox input").Change(false);
        AdminFixture.WaitForTables(page);
        // The name search finds the inactive bundle once the checkbox is cleared again.
        page.Find(".mud-table-toolbar input[placeholder=Search]").Change(off.ProductGroupName);
        page.WaitForAssertion(() => Assert.Contains(off.ProductGroupName, Assert.Single(Rows(page))));
        AdminFixture.WaitForTables(page);

        // Switching the inactive bundle on is stored at once, with no save button.
        page.Find("tbody tr .mud-switch input").Click();
        page.Find("tbody tr .mud-switch input").Change(true);
        page.WaitForAssertion(() => Assert.True(_fixture.NewDb().ProductGroup.Single(e => e.ProductGroupKey == off.ProductGroupKey).IsActive));
        AdminFixture.WaitForTables(page);

        // The row copy makes a bundle named "複製" plus the old name, linked to the same category.
        page.FindAll("tbody tr button").First(e => e.TextContent == "產品複製").Click();
        page.WaitForAssertion(() => Assert.Contains(Rows(page), e => e.Contains("複製" + off.ProductGroupName)));
        var copy = _fixture.NewDb().ProductGroup.Single(e => e.ProductGroupName == "複製" + off.ProductGroupName);
        Assert.Equal(cls.ProductClassId, _fixture.NewDb().ProductGroupToClass.Single(e => e.ProductGroupId == copy.ProductGroupId).ProductClassId);

        // Deletes the row that is not the copy, that is the original inactive bundle, and its
        // category link goes with it.
        page.FindAll("tbody tr").First(e => !e.TextContent.Contains("複製" + off.ProductGroupName)).QuerySelector("td:last-child .mud-icon-button").Click();
        Answer(dialogs, "確定");
        page.WaitForAssertion(() => Assert.Empty(_fixture.NewDb().ProductGroup.Where(e => e.ProductGroupKey == off.ProductGroupKey)));
        Assert.Empty(_fixture.NewDb().ProductGroupToClass.Where(e => e.ProductGroupId == off.ProductGroupId));
        AdminFixture.WaitForTables(page);
    }

    [Fact]
    public async Task New_bundle_is_saved_refused_on_a_taken_number_and_shown_again()
    {
        var cls = AddClass();
        var number = NewName("G");
        var id = Guid.NewGuid();
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<ProductCombintData>(ctx, ("Id", id));

        // The category is set through the Cascader's ValueChanged, as picking in its dropdown
        // would.
        await page.InvokeAsync(() => page.FindComponent<Cascader<string>>().Instance.ValueChanged.InvokeAsync(cls.ProductClassId.ToString()));
        Type(page, "產品編號", number);
        Type(page, "產品名稱(不得有空白以及特殊符號)", "組合一");
        Type(page, "對應條碼", "4710001");
        page.Find(".mud-switch input").Change(true);
        page.FindAll("button").First(e => e.TextContent.Trim() == "儲存").Click();
        Answer(dialogs, "OK");
        using (var db = _fixture.NewDb())
        {
            var saved = db.ProductGroup.Single(e => e.ProductGroupId == id);
            Assert.Equal(("組合一", "4710001", true), (saved.ProductGroupName, saved.BarCode, saved.IsActive));
            Assert.Equal(cls.ProductClassId, db.ProductGroupToClass.Single(e => e.ProductGroupId == id).ProductClassId);
            // Saving a new bundle also creates one ProductStock row under its number.
            Assert.Single(db.ProductStock.Where(e => e.ProductNo == number));
        }

        // A second new bundle with the same number is refused with a message, and no second row is
        // stored.
        var other = AdminFixture.RenderPage<ProductCombintData>(ctx, ("Id", Guid.NewGuid()));
        Type(other, "產品編號", number);
        other.FindAll("button").First(e => e.TextContent.Trim() == "儲存").Click();
        dialogs.WaitForAssertion(() => Assert.Contains("已有此筆產品編號", dialogs.Markup));
        Answer(dialogs, "OK");
        Assert.Equal(1, _fixture.NewDb().ProductGroup.Count(e => e.ProductGroupNo == number));

        // Opening the saved id again shows the stored number, barcode and category.
        var again = AdminFixture.RenderPage<ProductCombintData>(ctx, ("Id", id));
        var values = again.FindAll("input").Select(e => e.GetAttribute("value")).ToList();
        Assert.Contains(number, values);
        Assert.Contains("4710001", values);
        Assert.Equal(cls.ProductClassId.ToString(), again.FindComponent<Cascader<string>>().Instance.Value);
        again.FindAll("button").First(e => e.TextContent.Trim() == "返回").Click();
        // Going back leads to the bundle list with its default route values.
        again.WaitForAssertion(() => Assert.EndsWith("/productcombint/0/0/@/@/@", ctx.Services.GetRequiredService<NavigationManager>().Uri));
    }

    [Fact]
    public async Task Saved_bundle_stores_images_other_settings_and_related_products()
    {
        var cls = AddClass();
        var bundle = AddBundle(cls, NewName("組"));
        var product = AddProduct(cls);
        var image = AddImage();
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<ProductCombintData>(ctx, ("Id", bundle.ProductGroupId));

        Tab(page, "產品圖片");
        // The add image button opens a picker listing the seeded images; ticking one and
        // confirming attaches it.
        page.FindAll("button").First(e => e.TextContent.Trim() == "加入圖片").Click();
        dialogs.WaitForAssertion(() => Assert.Contains(image.Title, dialogs.Markup));
        dialogs.FindAll(".mud-checkbox").First(e => e.TextContent.Contains(image.Title)).QuerySelector("input").Change(true);
        Answer(dialogs, "確定");
        page.WaitForAssertion(() => Assert.Contains("/uploads/images/", page.Find("tbody tr img").GetAttribute("src")));
        // The stored image row carries the bundle's key as well as its id.
        Assert.Equal(bundle.ProductGroupKey, _fixture.NewDb().ProductGroupImage.Single(e => e.ProductGroupId == bundle.ProductGroupId).ProductGroupKey);

        Tab(page, "其他設定");
        Type(page, "安全庫存", "3");
        Type(page, "目前庫存", "12");
        page.FindAll("button").First(e => e.TextContent.Trim() == "更新").Click();
        Answer(dialogs, "OK");
        var stored = _fixture.NewDb().ProductGroup.Single(e => e.ProductGroupKey == bundle.ProductGroupKey);
        // Safety stock and current stock are stored as floats.
        Assert.Equal((3f, 12f), (stored.SafeCostQty, stored.CostQty));

        Tab(page, "相關產品");
        // Importing by category adds the products of the bundle's category, here the one seeded
        // product, to the related products.
        page.FindAll("button").First(e => e.TextContent.Trim() == "產品分類匯入").Click();
        page.WaitForAssertion(() => Assert.Contains(product.ProductName, Assert.Single(Rows(page))));

        // A fresh render checks that stock and images load back on their tabs.
        var again = AdminFixture.RenderPage<ProductCombintData>(ctx, ("Id", bundle.ProductGroupId));
        Tab(again, "其他設定");
        again.WaitForAssertion(() => Assert.Contains("12", again.FindAll("input").Select(e => e.GetAttribute("value"))));
        Tab(again, "產品圖片");
        again.WaitForAssertion(() => Assert.Single(again.FindAll("tbody tr img")));
        AdminFixture.WaitForTables(again);
    }

    [Fact]
    public async Task Saved_bundle_stores_descriptions_seo_and_items()
    {
        var cls = AddClass();
        var bundle = AddBundle(cls, NewName("組"));
        var product = AddProduct(cls);
        await using var ctx = _fixture.CreateContext();
        // The description editor's content is read through TinyMceGetValue, so bUnit's interop
        // returns this HTML for "NowDesc".
        ctx.JSInterop.Setup<string>("TinyMceGetValue", "NowDesc").SetResult("<p>說明</p>");
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<ProductCombintData>(ctx, ("Id", bundle.ProductGroupId));

        Tab(page, "產品說明");
        page.FindAll("button").First(e => e.TextContent.Trim() == "更新").Click();
        Answer(dialogs, "OK");
        // The main description is stored as the ProductGroupDesc row with DescType 0.
        Assert.Equal("<p>說明</p>", _fixture.NewDb().ProductGroupDesc.Single(e => e.ProductGroupId == bundle.ProductGroupId && e.DescType == 0).DescContent);

        Tab(page, "SEO設定");
        Type(page, "SEO描述", "描述文字");
        page.FindAll("button").First(e => e.TextContent.Trim() == "更新").Click();
        Answer(dialogs, "OK");
        Assert.Equal("描述文字", _fixture.NewDb().ProductGroupSeo.Single(e => e.ProductGroupId == bundle.ProductGroupId).ProductMetaDesc);

        Tab(page, "組合項目");
        var selects = page.FindComponents<MudSelect<int>>();
        var classKey = _fixture.NewDb().ProductClass.Single(e => e.ProductClassId == cls.ProductClassId).ProductClassKey;
        // The category select takes a ProductClassKey, and the product select then takes a
        // ProductKey.
        await page.InvokeAsync(() => selects.First(e => e.Instance.Label == "產品類別").Instance.ValueChanged.InvokeAsync(classKey));
        await page.InvokeAsync(() => selects.First(e => e.Instance.Label == "產品").Instance.ValueChanged.InvokeAsync(product.ProductKey));
        page.Find("#combine-table .mud-toolbar .mud-icon-button").Click();
        page.WaitForAssertion(() => Assert.Contains(product.ProductName, Assert.Single(page.FindAll("#combine-table tbody tr")).TextContent));
        // The item's cost price is taken from the product's SugesstPrice of 250.
        page.WaitForAssertion(() => Assert.Equal(250m, _fixture.NewDb().ProductGroupItem.Single(e => e.ProductGroupId == bundle.ProductGroupId).CostPrice));

        var again = AdminFixture.RenderPage<ProductCombintData>(ctx, ("Id", bundle.ProductGroupId));
        Tab(again, "SEO設定");
        again.WaitForAssertion(() => Assert.Contains("描述文字", again.FindAll("input").Select(e => e.GetAttribute("value"))));
        Tab(again, "產品說明");
        // On reload the stored HTML is pushed back into the editor through TinyMceSetContent as
        // its second argument.
        again.WaitForAssertion(() => Assert.Contains(ctx.JSInterop.Invocations, e => e.Identifier == "TinyMceSetContent" && (string)e.Arguments[1] == "<p>說明</p>"));
        Tab(again, "組合項目");
        again.Find("#combine-table tbody tr .mud-icon-button").Click();
        // Deleting an item is confirmed with "是" and removes the stored ProductGroupItem.
        Answer(dialogs, "是");
        again.WaitForAssertion(() => Assert.Empty(again.FindAll("#combine-table tbody tr")));
        Assert.Empty(_fixture.NewDb().ProductGroupItem.Where(e => e.ProductGroupId == bundle.ProductGroupId));
    }

    [Fact]
    public async Task Banner_page_adds_edits_and_deletes_product_banners()
    {
        var image = AddImage();
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<ProductBannerManagement>(ctx);

        // The toolbar icon button opens the image picker; confirming a ticked image adds a banner
        // row for it.
        page.Find(".mud-table-toolbar .mud-icon-button").Click();
        dialogs.WaitForAssertion(() => Assert.Contains(image.Title, dialogs.Markup));
        dialogs.FindAll(".mud-checkbox").First(e => e.TextContent.Contains(image.Title)).QuerySelector("input").Change(true);
        Answer(dialogs, "確定");
        page.WaitForAssertion(() => Assert.Contains(Rows(page), e => e.Contains(image.Title)));
        var banner = _fixture.NewDb().BannerItem.Single(e => e.ResourceImagesFilesId == image.ResourceImagesFilesId);
        // Banners added on this page are stored with PageGroupType 1.
        Assert.Equal(1, banner.PageGroupType);

        // Clicking the first cell opens the row for editing; its first two inputs are the title
        // and the link.
        page.FindAll("tbody tr").First(e => e.TextContent.Contains(image.Title)).QuerySelector("td").Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr input")));
        var inputs = page.FindAll("tbody tr input");
        inputs[0].Change("春節");
        inputs[1].Change("/public/products/1");
        var manager = page.FindComponent<BrabeTia.Shares.Shared.BannerItemManagement>();
        // The render count is taken before the commit so that the wait below can tell when the
        // list has been drawn again.
        var renders = manager.RenderCount;
        // The edit row's button just before the last one commits the edit.
        page.FindAll("tbody tr").First(e => e.QuerySelector("input") != null).QuerySelectorAll("button").Reverse().Skip(1).First().Click();
        page.WaitForAssertion(() => Assert.Equal("春節", _fixture.NewDb().BannerItem.Single(e => e.BannerItemId == banner.BannerItemId).Title));
        // Once the saved rows are shown again, a cancelled edit shows the stored title at once.
        manager.WaitForState(() => manager.RenderCount >= renders + 2);
        page.FindAll("tbody tr").First(e => e.TextContent.Contains("春節")).QuerySelector("td").Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr input")));
        page.FindAll("tbody tr input")[0].Change("未存");
        // The last button cancels, so "未存" is never stored and the stored title is shown again.
        page.FindAll("tbody tr").First(e => e.QuerySelector("input") != null).QuerySelectorAll("button").Last().Click();
        page.WaitForAssertion(() => Assert.Contains(Rows(page), e => e.Contains("春節") && !e.Contains("未存")));

        var again = AdminFixture.RenderPage<ProductBannerManagement>(ctx);
        // A fresh page deletes the edited banner through the row's last icon button.
        again.FindAll("tbody tr").First(e => e.TextContent.Contains("春節") && e.TextContent.Contains("/public/products/1")).QuerySelectorAll(".mud-icon-button").Last().Click();
        Answer(dialogs, "確定");
        page.WaitForAssertion(() => Assert.Empty(_fixture.NewDb().BannerItem.Where(e => e.BannerItemId == banner.BannerItemId)));
    }

    [Fact]
    public async Task Class_picker_dialog_returns_the_chosen_class()
    {
        var cls = AddClass();
        await using var ctx = _fixture.CreateContext();
        // The popover provider renders the select's open list, where the seeded category must
        // appear.
        var popovers = ctx.Render<MudPopoverProvider>();
        var dialogs = ctx.Render<MudDialogProvider>();
        var service = ctx.Services.GetRequiredService<IDialogService>();
        // The dialog is shown through IDialogService, and its reference gives the result once it
        // closes.
        var reference = await dialogs.InvokeAsync(() => service.ShowAsync<OptionSelectDiag>());

        dialogs.WaitForState(() => dialogs.FindComponents<MudSelect<Guid>>().Count > 0);
        var select = dialogs.FindComponent<MudSelect<Guid>>();
        select.Find(".mud-input-control").Click();
        popovers.WaitForAssertion(() => Assert.Contains(cls.ProductClassName, popovers.Markup));
        await dialogs.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync(cls.ProductClassId));
        Answer(dialogs, "確認");
        var result = await reference.Result;
        // The dialog's result data is the chosen category's id.
        Assert.Equal(cls.ProductClassId, result.Data);
    }

    [Fact]
    public async Task Unsaved_bundle_keeps_to_the_basic_tab_and_stock_activation_is_not_undone()
    {
        await using var ctx = _fixture.CreateContext();
        var dialogs = ctx.Render<MudDialogProvider>();
        var page = AdminFixture.RenderPage<ProductCombintData>(ctx, ("Id", Guid.NewGuid()));
        // On an unsaved bundle, leaving the basic tab brings up a message; after OK the basic tab
        // stays active.
        Tab(page, "相關產品");
        Answer(dialogs, "OK");
        page.WaitForAssertion(() => Assert.Contains("mud-tab-active", page.FindAll(".mud-tab").First(e => e.TextContent.Trim() == "產品基本資料").ClassName));

        // The bundle starts inactive; the stock update comes first and the basic tab is saved
        // afterwards without touching its switch.
        var bundle = AddBundle(AddClass(), NewName("組"), active: false);
        var saved = AdminFixture.RenderPage<ProductCombintData>(ctx, ("Id", bundle.ProductGroupId));
        Tab(saved, "其他設定");
        Type(saved, "安全庫存", "1");
        Type(saved, "目前庫存", "5");
        saved.FindAll("button").First(e => e.TextContent.Trim() == "更新").Click();
        Answer(dialogs, "OK");
        Tab(saved, "產品基本資料");
        saved.FindAll("button").First(e => e.TextContent.Trim() == "儲存").Click();
        Answer(dialogs, "OK");
        // The bundle is still active after the basic save, so that save does not turn back the
        // activation that came with the stock update.
        Assert.True(_fixture.NewDb().ProductGroup.Single(e => e.ProductGroupKey == bundle.ProductGroupKey).IsActive);
    }
}
