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
using Microsoft.Extensions.DependencyInjection;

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

    static AngleSharp.Dom.IElement Field<T>(IRenderedComponent<T> page, string label) where T : IComponent =>
        page.FindAll(".mud-input-control").First(e => e.QuerySelector("label")?.TextContent.Trim().StartsWith(label) == true).QuerySelector("input, textarea");

    static (string, object)[] DataRoute(Guid id) => new (string, object)[] { ("Id", id), ("SortLabel", null) };

    // Fills the basic tab of the editor of a new product.
    static async Task<IRenderedComponent<ProductData>> NewProduct(IRenderedComponent<IComponent> host, Guid? classId, string number, string name)
    {
        var page = host.FindComponent<ProductData>();
        if (classId != null)
        {
            var cascader = page.FindComponent<Cascader<string>>();
            await page.InvokeAsync(() => cascader.Instance.ValueChanged.InvokeAsync(classId.ToString()));
        }
        Field(page, "產品編號").Change(number);
        Field(page, "產品名稱").Change(name);
        return page;
    }

    static void Tab<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
        page.FindAll(".mud-tab").First(e => e.TextContent.Contains(text)).Click();

    // Clicks a table row into edit, runs edit on the row's element, then commits it.
    static void EditRow<T>(IRenderedComponent<T> page, int row, Action<AngleSharp.Dom.IElement> edit) where T : IComponent
    {
        page.FindAll("tbody tr")[row].Click();
        edit(page.FindAll("tbody tr")[row]);
        page.FindAll("tbody tr")[row].QuerySelectorAll("button").First().Click();
    }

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

    [Fact]
    public async Task Editor_creates_a_product_reopens_it_and_goes_back_to_the_list()
    {
        var cls = AddClass(Lcid);
        var tag = NewName("標籤");
        using (var db = _fixture.NewDb())
        {
            db.ProductTag.Add(new ProductTag { ProductTagName = tag, LCID = Lcid });
            db.SaveChanges();
        }
        var id = Guid.NewGuid();
        var number = NewName("新");
        await using var ctx = _fixture.CreateContext();
        Render<ProductData>(ctx, out var host, DataRoute(id));
        var page = await NewProduct(host, cls.ProductClassId, number, "新產品");
        Field(page, "建議售價").Change("99");
        var tags = page.FindComponent<MudBlazor.MudSelect<string>>();
        await page.InvokeAsync(() => tags.Instance.SelectedValuesChanged.InvokeAsync(new HashSet<string> { tag }));
        ClickButton(page, "儲存");
        host.WaitForAssertion(() => ClickButton(host, "OK"));
        using (var db = _fixture.NewDb())
        {
            var product = db.Product.Single(e => e.ProductId == id);
            Assert.Equal(("新產品", 99m, cls.ProductClassName), (product.ProductName, product.SugesstPrice, product.ProductClassName));
            Assert.Equal(cls.ProductClassId, db.ProductToClass.Single(e => e.ProductId == id).ProductClassId);
            Assert.Equal("0000", db.ProductStock.Single(e => e.ProductNo == number).WareHourseNo);
            Assert.Equal(tag, db.ProductToTag.Single(e => e.ProductId == id).ProductTag);
            Assert.Equal("新產品", db.ProductSeo.Single(e => e.ProductId == id).ProductMetaTitle);
            db.ProductStock.Single(e => e.ProductNo == number).CostQty = 7;
            db.SaveChanges();
        }

        await using var ctx2 = _fixture.CreateContext();
        var reopened = AdminFixture.RenderPage<ProductData>(ctx2, DataRoute(id));
        Assert.Equal(number, Field(reopened, "產品編號").GetAttribute("value"));
        Assert.Equal("新產品", Field(reopened, "產品名稱").GetAttribute("value"));
        Assert.Equal(cls.ProductClassId.ToString(), reopened.FindComponent<Cascader<string>>().Instance.Value);
        Assert.Equal(new[] { tag }, reopened.FindComponent<MudBlazor.MudSelect<string>>().Instance.SelectedValues);
        Tab(reopened, "其他設定");
        reopened.WaitForAssertion(() => Assert.Equal("7", Field(reopened, "目前庫存").GetAttribute("value")));

        ClickButton(reopened, "返回");
        Assert.EndsWith("/products/1/0/@/@/@", ctx2.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task Editor_refuses_missing_fields_and_a_number_already_in_stock()
    {
        var cls = AddClass(Lcid);
        var taken = AddProduct(NewName("已有"));
        using (var db = _fixture.NewDb())
        {
            db.ProductStock.Add(new ProductStock { ProductNo = taken.ProductNo, WareHourseNo = "0000" });
            db.SaveChanges();
        }
        var id = Guid.NewGuid();
        await using var ctx = _fixture.CreateContext();
        Render<ProductData>(ctx, out var host, DataRoute(id));
        foreach (var (classId, number, name, message) in new[]
        {
            ((Guid?)null, "X1", "名", "未選擇產品類別"),
            (cls.ProductClassId, "", "名", "未填寫產品編號"),
            (cls.ProductClassId, "X1", "", "未填寫產品名稱"),
            (cls.ProductClassId, taken.ProductNo, "名", "已有此筆產品編號"),
        })
        {
            var page = await NewProduct(host, classId, number, name);
            ClickButton(page, "儲存");
            host.WaitForAssertion(() => Assert.Contains(message, host.Find(".mud-dialog").TextContent));
            ClickButton(host, "OK");
            host.WaitForAssertion(() => Assert.Empty(host.FindAll(".mud-dialog")));
        }
        Assert.False(_fixture.NewDb().Product.Any(e => e.ProductId == id));
    }

    [Fact]
    public async Task Editor_images_are_added_from_the_library_uploaded_edited_and_deleted()
    {
        var product = AddProduct(NewName("圖"));
        var library = new ResourceImagesFiles
        {
            ResourceImagesFilesId = Guid.NewGuid(), Title = NewName("庫"), PureFileName = "x", Extenstion = "png",
            PureLoadPath = "/uploads/images/", LoadPath = "/uploads/images/x.png", CreatedTime = DateTime.Now,
        };
        using (var db = _fixture.NewDb())
        {
            db.ResourceImagesFiles.Add(library);
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var page = Render<ProductData>(ctx, out var host, DataRoute(product.ProductId));
        Tab(page, "產品圖片");

        ClickButton(page, "加入圖片");
        host.WaitForAssertion(() => host.FindAll(".mud-dialog .mud-checkbox").First(e => e.TextContent.Contains(library.Title)).QuerySelector("input").Change(true));
        ClickButton(host, "確定");
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));

        var name = NewName("up") + ".png";
        using (var bitmap = new SkiaSharp.SKBitmap(8, 6))
        {
            var png = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(png, name));
        }
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        using (var db = _fixture.NewDb())
        {
            var uploaded = db.ResourceImagesFiles.Single(e => e.FileName == name);
            Assert.Equal((8, 6), (uploaded.Width, uploaded.Height));
            Assert.True(File.Exists(Path.Combine(AdminFixture.SrcDir, "wwwroot/uploads/images/products", uploaded.PureFileName + "_1.png")));
            Assert.Equal(new[] { (library.ResourceImagesFilesId, 10), (uploaded.ResourceImagesFilesId, 20) },
                db.ProductImage.Where(e => e.ProductId == product.ProductId).OrderBy(e => e.SortBy).AsEnumerable().Select(e => (e.ResourceImagesFilesId, e.SortBy)));
        }

        EditRow(page, 0, row =>
        {
            row.QuerySelectorAll("input")[0].Change("30");
            row.QuerySelector(".mud-switch input").Change(true);
            row.QuerySelectorAll("input")[2].Change("標題");
            row.QuerySelectorAll("input")[3].Change("替代");
        });
        page.WaitForAssertion(() =>
        {
            using var db = _fixture.NewDb();
            var image = db.ProductImage.Single(e => e.ResourceImagesFilesId == library.ResourceImagesFilesId);
            Assert.Equal((30, true), (image.SortBy, image.IsMain));
            var file = db.ResourceImagesFiles.Single(e => e.ResourceImagesFilesId == library.ResourceImagesFilesId);
            Assert.Equal(("標題", "替代"), (file.Title, file.Alt));
        });

        page.WaitForAssertion(() => Assert.Contains("標題", page.FindAll("tbody tr")[1].TextContent));
        page.FindAll("tbody tr")[1].QuerySelector("button.mud-icon-button").Click();
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        Assert.False(_fixture.NewDb().ProductImage.Any(e => e.ResourceImagesFilesId == library.ResourceImagesFilesId));
    }

    [Fact]
    public async Task Editor_files_of_a_type_are_added_edited_and_deleted()
    {
        var product = AddProduct(NewName("檔"));
        var file = new ResourceFiles { ResourceFilesId = Guid.NewGuid(), Title = NewName("型錄"), PureFileName = "cat", Extenstion = "pdf" };
        using (var db = _fixture.NewDb())
        {
            db.ResourceFiles.Add(file);
            // A plain file (type 0) sorted 50 does not move the numbering of the catalogues.
            db.ProductFile.Add(new ProductFile { ProductFileId = Guid.NewGuid(), ProductId = product.ProductId, ResourceFilesId = file.ResourceFilesId, FileType = 0, SortBy = 50 });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var page = Render<ProductFileUpload>(ctx, out var host, ("Id", product.ProductId));
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        var type = page.FindComponent<MudBlazor.MudSelect<int>>();
        await page.InvokeAsync(() => type.Instance.ValueChanged.InvokeAsync(1));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody tr")));

        ClickButton(page, "加入檔案");
        host.WaitForAssertion(() => host.FindAll(".mud-dialog .mud-checkbox").First(e => e.TextContent.Contains(file.Title)).QuerySelector("input").Change(true));
        ClickButton(host, "確定");
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        Assert.Equal(10, _fixture.NewDb().ProductFile.Single(e => e.ProductId == product.ProductId && e.FileType == 1).SortBy);

        EditRow(page, 0, row =>
        {
            row.QuerySelectorAll("input")[1].Change("20");
            row.QuerySelector(".mud-switch input").Change(true);
            row.QuerySelectorAll("input")[3].Change("目錄");
        });
        page.WaitForAssertion(() =>
        {
            using var db = _fixture.NewDb();
            var link = db.ProductFile.Single(e => e.ProductId == product.ProductId && e.FileType == 1);
            Assert.Equal((20, true), (link.SortBy, link.IsMain));
            Assert.Equal("目錄", db.ResourceFiles.Single(e => e.ResourceFilesId == file.ResourceFilesId).Title);
        });

        page.Find("tbody tr button.mud-icon-button").Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody tr")));
        Assert.Equal(new[] { 0 }, _fixture.NewDb().ProductFile.Where(e => e.ProductId == product.ProductId).Select(e => e.FileType));
    }

    [Fact]
    public async Task Editor_other_settings_descriptions_and_seo_are_stored_and_shown_again()
    {
        var product = AddProduct(NewName("設"));
        using (var db = _fixture.NewDb())
        {
            db.ProductStock.Add(new ProductStock { ProductNo = product.ProductNo, WareHourseNo = "0000" });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        ctx.JSInterop.Setup<string>("TinyMceGetValue", "NowDesc").SetResult("<p>購物須知</p>");
        var page = Render<ProductData>(ctx, out var host, DataRoute(product.ProductId));

        Tab(page, "其他設定");
        Field(page, "安全庫存").Change("5");
        Field(page, "目前庫存").Change("50");
        page.Find(".mud-switch input").Change(true);
        var ship = page.FindComponent<MudBlazor.MudSelect<short>>();
        await page.InvokeAsync(() => ship.Instance.ValueChanged.InvokeAsync((short)2));
        ClickButton(page, "更新");
        host.WaitForAssertion(() => ClickButton(host, "OK"));

        Tab(page, "產品說明");
        var type = page.FindComponent<MudBlazor.MudSelect<int>>();
        await page.InvokeAsync(() => type.Instance.ValueChanged.InvokeAsync(2));
        ClickButton(page, "更新");
        host.WaitForAssertion(() => ClickButton(host, "OK"));

        Tab(page, "SEO設定");
        Field(page, "SEO標題").Change("標題");
        Field(page, "FB網址").Change("https://example.com/p");
        ClickButton(page, "更新");
        host.WaitForAssertion(() => ClickButton(host, "OK"));

        using (var db = _fixture.NewDb())
        {
            var saved = db.Product.Single(e => e.ProductKey == product.ProductKey);
            Assert.Equal((5f, true, (short)2, true), (saved.SafeCostQty, saved.ZeroQtyBuy, saved.ShipType, saved.IsActive));
            Assert.Equal(50f, db.ProductStock.Single(e => e.ProductNo == product.ProductNo).CostQty);
            Assert.Equal("<p>購物須知</p>", db.ProductDesc.Single(e => e.ProductId == product.ProductId && e.DescType == 2).DescContent);
            var seo = db.ProductSeo.Single(e => e.ProductId == product.ProductId);
            Assert.Equal(("標題", "https://example.com/p"), (seo.ProductMetaTitle, seo.ProductMetaOGUrl));
        }

        await using var ctx2 = _fixture.CreateContext();
        var reopened = AdminFixture.RenderPage<ProductData>(ctx2, DataRoute(product.ProductId));
        Tab(reopened, "其他設定");
        Assert.Equal("50", Field(reopened, "目前庫存").GetAttribute("value"));
        Tab(reopened, "SEO設定");
        Assert.Equal("標題", Field(reopened, "SEO標題").GetAttribute("value"));
        Tab(reopened, "產品說明");
        var type2 = reopened.FindComponent<MudBlazor.MudSelect<int>>();
        await reopened.InvokeAsync(() => type2.Instance.ValueChanged.InvokeAsync(2));
        reopened.WaitForAssertion(() => Assert.Contains(ctx2.JSInterop.Invocations["TinyMceSetContent"], e => (string)e.Arguments[1] == "<p>購物須知</p>"));
    }

    [Fact]
    public async Task Editor_related_products_are_imported_by_category_and_by_tag_and_deleted()
    {
        var cls = AddClass(Lcid);
        var tag = NewName("關聯");
        var product = AddProduct(NewName("主"), classId: cls.ProductClassId);
        var sameClass = AddProduct(NewName("同類"), classId: cls.ProductClassId);
        var sameTag = AddProduct(NewName("同標"));
        AddProduct(NewName("無關"));
        using (var db = _fixture.NewDb())
        {
            db.ProductToTag.AddRange(new ProductToTag { ProductToTagId = Guid.NewGuid(), ProductId = product.ProductId, ProductTag = tag },
                new ProductToTag { ProductToTagId = Guid.NewGuid(), ProductId = sameTag.ProductId, ProductTag = tag });
            db.SaveChanges();
        }
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<ProductData>(ctx, DataRoute(product.ProductId));
        Tab(page, "相關產品");
        ClickButton(page, "產品分類匯入");
        page.WaitForAssertion(() => Assert.Equal(new[] { sameClass.ProductName }, page.FindAll("tbody tr td:nth-child(2)").Select(e => e.TextContent)));
        ClickButton(page, "文字分類匯入");
        ClickButton(page, "產品分類匯入");
        page.WaitForAssertion(() => Assert.Equal(new[] { sameClass.ProductName, sameTag.ProductName }, page.FindAll("tbody tr td:nth-child(2)").Select(e => e.TextContent)));

        page.Find("tbody tr button.mud-icon-button").Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { sameTag.ProductName }, page.FindAll("tbody tr td:nth-child(2)").Select(e => e.TextContent)));
        Assert.Equal(new[] { sameTag.ProductId }, _fixture.NewDb().ProductsRelated.Where(e => e.ProductKey == product.ProductKey && !e.IsGroup).Select(e => e.RelatedProductId));
    }
}
