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
}
