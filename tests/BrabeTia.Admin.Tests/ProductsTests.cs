using System.Globalization;
using BootstrapBlazor.Components;
using BrabeTia.Admin.Apps.Prodocts;
using BrabeTia.Admin.Apps.Prodocts.Data;
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Admin.Tests;

[Collection("db")]
public class ProductsTests
{
    readonly AdminFixture _fixture;

    public ProductsTests(AdminFixture fixture)
    {
        _fixture = fixture;
    }

    static int Lcid => CultureInfo.CurrentCulture.LCID;

    static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    // The parameters the router gives ProductList on /products and ProductData on /products/data/{id}.
    static readonly (string, object)[] ListRoute = { ("CurrentPage", 0), ("SortLabel", null), ("ClassId", null) };

    Product AddProduct(string name, bool active = false, int sortBy = 10, Guid? classId = null, bool ext = false)
    {
        using var db = _fixture.NewDb();
        var product = new Product
        {
            ProductId = Guid.NewGuid(), ProductNo = NewName("N"), ProductName = name, IsActive = active, SortBy = sortBy,
            LCID = Lcid, EnableSpec = true, StandardPrice = 200, SugesstPrice = 150, CreatedTime = DateTime.Now, LastUpdateTime = DateTime.Now,
        };
        db.Product.Add(product);
        if (classId != null)
        {
            db.ProductToClass.Add(new ProductToClass { ProductId = product.ProductId, ProductClassId = classId.Value, IsExtClass = ext });
        }
        db.SaveChanges();
        return product;
    }

    BrabeTia.Models.Products.ProductClass AddClass(int lcid, params string[] specs)
    {
        using var db = _fixture.NewDb();
        var item = new BrabeTia.Models.Products.ProductClass { ProductClassId = Guid.NewGuid(), ProductClassName = NewName("類"), LCID = lcid, IsActive = true };
        db.ProductClass.Add(item);
        db.SaveChanges();
        foreach (var spec in specs)
        {
            db.Spec.Add(new Spec { SpecId = Guid.NewGuid(), SpecName = spec, ProductClassId = item.ProductClassId, ProductClassKey = item.ProductClassKey });
        }
        db.SaveChanges();
        return item;
    }

    static void Search<T>(IRenderedComponent<T> page, string text) where T : IComponent
    {
        var input = page.Find(".mud-table-toolbar input[placeholder=Search]");
        input.Input(text);
        input.Change(text);
    }

    static List<string> Names(IRenderedComponent<ProductList> page) =>
        page.FindAll("tbody tr td:nth-child(3)").Select(e => e.TextContent.Trim()).ToList();

    static void ClickButton<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
        page.FindAll("button").First(e => e.TextContent.Trim() == text).Click();

    // As AdminFixture.RenderPage, keeping the host, whose dialog provider shows the dialogs.
    static IRenderedComponent<T> Render<T>(BunitContext ctx, out IRenderedComponent<IComponent> host, params (string Name, object Value)[] parameters) where T : IComponent
    {
        var root = ctx.Render(b =>
        {
            b.OpenComponent<MudBlazor.MudPopoverProvider>(0);
            b.CloseComponent();
            b.OpenComponent<MudBlazor.MudDialogProvider>(1);
            b.CloseComponent();
            b.OpenComponent<T>(2);
            foreach (var (name, value) in parameters)
            {
                b.AddAttribute(3, name, value);
            }
            b.CloseComponent();
        });
        host = (IRenderedComponent<IComponent>)root;
        return root.FindComponent<T>();
    }

    [Fact]
    public async Task List_opens_on_the_menu_url_and_filters_sorts_and_pages()
    {
        var prefix = NewName("列表");
        var cls = AddClass(Lcid);
        for (var i = 0; i < 11; i++)
        {
            AddProduct(prefix + (char)('a' + i), sortBy: 200 - i);
        }
        var linked = AddProduct(prefix + "linked", sortBy: 500, classId: cls.ProductClassId);
        var extra = AddProduct(prefix + "extra", sortBy: 501, classId: cls.ProductClassId, ext: true);
        var active = AddProduct(prefix + "active", active: true);

        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<ProductList>(ctx, ListRoute);
        Search(page, prefix);
        // Inactive ones first, by SortBy, ten a page.
        page.WaitForAssertion(() => Assert.Equal(prefix + "k", Names(page).First()));
        Assert.Equal(10, Names(page).Count);
        page.Find("button[aria-label='Next page']").Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "linked", prefix + "extra" }, Names(page).Skip(1)));

        // Still on page 2: by name, then by name descending.
        page.FindAll(".mud-table-sort-label").First(e => e.TextContent.Contains("產品名稱")).Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "j", prefix + "k", prefix + "linked" }, Names(page)));
        page.FindAll(".mud-table-sort-label").First(e => e.TextContent.Contains("產品名稱")).Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "c", prefix + "b", prefix + "a" }, Names(page)));

        var cascader = page.FindComponent<Cascader<string>>();
        await page.InvokeAsync(() => cascader.Instance.OnSelectedItemChanged(new[] { new CascaderItem(cls.ProductClassId.ToString(), cls.ProductClassName) }));
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "linked" }, Names(page)));
        page.FindAll(".mud-checkbox input").First(e => e.ParentElement.ParentElement.TextContent.Contains("加底層")).Change(true);
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "extra" }, Names(page)));

        page.FindAll(".mud-checkbox input").First(e => e.ParentElement.ParentElement.TextContent.Contains("加底層")).Change(false);
        await page.InvokeAsync(() => cascader.Instance.OnSelectedItemChanged(new[] { new CascaderItem(null, "請選擇") }));
        page.FindAll(".mud-checkbox input").First(e => e.ParentElement.ParentElement.TextContent.Trim() == "啟用").Change(true);
        page.WaitForAssertion(() => Assert.Equal(new[] { prefix + "active" }, Names(page)));
    }

    [Fact]
    public async Task List_row_copies_deletes_and_toggles_a_product()
    {
        var name = NewName("單筆");
        var cls = AddClass(Lcid);
        var product = AddProduct(name, classId: cls.ProductClassId);
        using (var db = _fixture.NewDb())
        {
            db.ProductDesc.Add(new ProductDesc { ProductDescId = Guid.NewGuid(), ProductId = product.ProductId, ProductKey = product.ProductKey, DescContent = "說明" });
            db.ProductDetail.Add(new ProductDetail { ProductDetailId = Guid.NewGuid(), ProductId = product.ProductId, ProductKey = product.ProductKey, ProductSerNo = NewName("S") });
            db.ProductImage.Add(new ProductImage { ProductImageId = Guid.NewGuid(), ProductId = product.ProductId, ProductKey = product.ProductKey });
            db.ProductSeo.Add(new ProductSeo { ProductSeoId = Guid.NewGuid(), ProductId = product.ProductId, ProductKey = product.ProductKey, ProductMetaTitle = "SEO" });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var page = Render<ProductList>(ctx, out var host, ListRoute);
        Search(page, name);
        page.WaitForAssertion(() => Assert.Single(Names(page)));

        ClickButton(page, "產品複製");
        page.WaitForAssertion(() => Assert.Equal(2, Names(page).Count));
        Product copy;
        using (var db = _fixture.NewDb())
        {
            copy = db.Product.Single(e => e.ProductName == "複製" + name);
            Assert.True(copy.SortBy > product.SortBy);
            Assert.Equal(cls.ProductClassId, db.ProductToClass.Single(e => e.ProductId == copy.ProductId).ProductClassId);
            Assert.Equal("說明", db.ProductDesc.Single(e => e.ProductKey == copy.ProductKey).DescContent);
            Assert.Single(db.ProductDetail.Where(e => e.ProductKey == copy.ProductKey));
            Assert.Single(db.ProductImage.Where(e => e.ProductKey == copy.ProductKey));
            Assert.Equal("SEO", db.ProductSeo.Single(e => e.ProductKey == copy.ProductKey).ProductMetaTitle);
        }

        // Delete the copy: the confirm dialog's cancel keeps it, 確定 removes it and its rows.
        page.FindAll("tbody tr")[1].QuerySelector("button.mud-icon-button").Click();
        host.WaitForAssertion(() => ClickButton(host, "取消"));
        page.FindAll("tbody tr")[1].QuerySelector("button.mud-icon-button").Click();
        host.WaitForAssertion(() => ClickButton(host, "確定"));
        page.WaitForAssertion(() => Assert.Equal(new[] { name }, Names(page)));
        using (var db = _fixture.NewDb())
        {
            Assert.False(db.Product.Any(e => e.ProductKey == copy.ProductKey));
            Assert.False(db.ProductDetail.Any(e => e.ProductKey == copy.ProductKey));
            Assert.False(db.ProductImage.Any(e => e.ProductKey == copy.ProductKey));
            Assert.Single(db.ProductToClass.Where(e => e.ProductClassId == cls.ProductClassId));
        }

        // The switch flips the product to active; the list of inactive ones then drops it.
        page.Find("tbody tr .mud-switch input").Click();
        page.WaitForAssertion(() => Assert.Empty(Names(page)));
        Assert.True(_fixture.NewDb().Product.Single(e => e.ProductKey == product.ProductKey).IsActive);
    }

    [Fact]
    public async Task List_ticked_rows_toggle_copy_to_another_language_and_delete()
    {
        var prefix = NewName("多筆");
        var a = AddProduct(prefix + "a");
        var b = AddProduct(prefix + "b");
        var english = AddClass(new CultureInfo("en-US").LCID);
        await using var ctx = _fixture.CreateContext();
        var page = Render<ProductList>(ctx, out var host, ListRoute);
        Search(page, prefix);
        page.WaitForAssertion(() => Assert.Equal(2, Names(page).Count));

        page.Find("thead .mud-checkbox input").Change(true);
        ClickButton(page, "是否啟用");
        page.WaitForAssertion(() => Assert.Empty(Names(page)));
        Assert.Equal(2, _fixture.NewDb().Product.Count(e => e.ProductName.StartsWith(prefix) && e.IsActive));

        page.FindAll(".mud-checkbox input").First(e => e.ParentElement.ParentElement.TextContent.Trim() == "啟用").Change(true);
        page.WaitForAssertion(() => Assert.Equal(2, Names(page).Count));
        page.Find("thead .mud-checkbox input").Change(true);
        ClickButton(page, "複製");
        host.WaitForElement(".mud-dialog");
        var culture = host.FindComponent<MudBlazor.MudSelect<CultureInfo>>();
        await host.InvokeAsync(() => culture.Instance.ValueChanged.InvokeAsync(new CultureInfo("en-US")));
        var category = host.FindComponent<MudBlazor.MudSelect<Guid>>();
        await host.InvokeAsync(() => category.Instance.ValueChanged.InvokeAsync(english.ProductClassId));
        ClickButton(host, "確認");
        host.WaitForAssertion(() => ClickButton(host, "OK"));
        using (var db = _fixture.NewDb())
        {
            var copies = db.Product.Where(e => e.ProductName.StartsWith(prefix) && e.LCID == english.LCID).ToList();
            Assert.Equal(2, copies.Count);
            Assert.All(copies, e => Assert.Equal(english.ProductClassId, db.ProductToClass.Single(l => l.ProductId == e.ProductId).ProductClassId));
        }

        page.WaitForAssertion(() => page.Find("thead .mud-checkbox input").Change(true));
        ClickButton(page, "刪除");
        host.WaitForAssertion(() => ClickButton(host, "是"));
        page.WaitForAssertion(() => Assert.Empty(Names(page)));
        Assert.False(_fixture.NewDb().Product.Any(e => e.ProductKey == a.ProductKey || e.ProductKey == b.ProductKey));
    }
}
