/*
 * Tests the product admin pages: the list, the editor and its tabs, the file upload page and the
 * variants table. Each page is rendered in bUnit with the route parameters the router would pass.
 * Every test seeds its own rows with unique names from NewName, so searches select only those rows
 * in the database shared by the collection. The tests drive MudBlazor and BootstrapBlazor controls
 * through their markup or by invoking component callbacks directly. After each action they wait on
 * the rendered table or read the database through a new context, because saves and reloads run
 * asynchronously. Helpers such as Field, ClickButton, Tab and Check find elements by their visible
 * label text, so renaming a label on a page breaks the tests that use it.
 */
using System.Globalization;
using BootstrapBlazor.Components;
using BrabeTia.Admin.Apps.Prodocts;
using BrabeTia.Admin.Apps.Prodocts.Data;
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using ProductClass = BrabeTia.Models.Products.ProductClass;
using Spec = BrabeTia.Models.Products.Spec;
using ProductTag = BrabeTia.Models.Products.ProductTag;
using Page = Bunit.IRenderedComponent<Microsoft.AspNetCore.Components.IComponent>;

namespace BrabeTia.Admin.Tests;

[Collection("db")]
public class ProductsTests
{
    readonly AdminFixture _fixture;

    public ProductsTests(AdminFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>
    /// Seeded products and classes use the current culture's LCID; the copy test sets this against
    /// en-US.
    /// </summary>
    static int Lcid => CultureInfo.CurrentCulture.LCID;

    /// <summary>
    /// The prefix plus the first 8 hex digits of a new Guid, so rows left by earlier runs never
    /// match a search.
    /// </summary>
    static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    // The parameters the router gives ProductList on /products and ProductData on /products/data/{id}.
    static readonly (string, object)[] ListRoute = { ("CurrentPage", 0), ("SortLabel", null), ("ClassId", null) };

    /// <summary>
    /// Inserts any mix of entities with one SaveChanges on a fresh context, so later reads see them
    /// committed.
    /// </summary>
    void Add(params object[] rows)
    {
        using var db = _fixture.NewDb();
        db.AddRange(rows);
        db.SaveChanges();
    }

    /// <summary>
    /// Products default to inactive, with SortBy 10 and a standard price of 200. When classId is
    /// given, a ProductToClass row is added, flagged IsExtClass when ext is true.
    /// </summary>
    Product AddProduct(string name, bool active = false, int sortBy = 10, Guid? classId = null, bool ext = false)
    {
        var product = new Product
        {
            ProductId = Guid.NewGuid(), ProductNo = NewName("N"), ProductName = name, IsActive = active, SortBy = sortBy,
            LCID = Lcid, EnableSpec = true, StandardPrice = 200, CreatedTime = DateTime.Now, LastUpdateTime = DateTime.Now,
        };
        Add(product);
        if (classId != null)
        {
            Add(new ProductToClass { ProductId = product.ProductId, ProductClassId = classId.Value, IsExtClass = ext });
        }
        return product;
    }

    /// <summary>
    /// Creates an active class with one Spec for each name; the variants table shows these specs as
    /// extra columns.
    /// </summary>
    ProductClass AddClass(int lcid, params string[] specs)
    {
        var item = new ProductClass { ProductClassId = Guid.NewGuid(), ProductClassName = NewName("類"), LCID = lcid, IsActive = true };
        Add(item);
        Add(specs.Select(e => new Spec { SpecId = Guid.NewGuid(), SpecName = e, ProductClassId = item.ProductClassId }).ToArray());
        return item;
    }

    /// <summary>
    /// Finds the toolbar search box by its Search placeholder.
    /// </summary>
    static void Search(Page page, string text) => page.Find(".mud-table-toolbar input[placeholder=Search]").Change(text);

    /// <summary>
    /// Returns the trimmed text of one column of every body row. Column 3 is the name in the
    /// product list; the related and variants tables pass 2 and 8.
    /// </summary>
    static List<string> Names(Page page, int column = 3) =>
        page.FindAll($"tbody tr td:nth-child({column})").Select(e => e.TextContent.Trim()).ToList();

    /// <summary>
    /// Sets the input of the first checkbox whose trimmed label equals the given text.
    /// </summary>
    static void Check(Page page, string label, bool value) =>
        page.FindAll(".mud-checkbox").First(e => e.TextContent.Trim() == label).QuerySelector("input").Change(value);

    /// <summary>
    /// Sets a MudSelect&lt;T&gt; by invoking its ValueChanged on the renderer's thread instead of
    /// opening the dropdown. FindComponent returns the first select of that type, so T must single
    /// out the intended select, for example CultureInfo, Guid, short or int.
    /// </summary>
    static Task Choose<T>(Page page, T value) =>
        page.InvokeAsync(() => page.FindComponent<MudSelect<T>>().Instance.ValueChanged.InvokeAsync(value));

    static void PickInDialog(Page host, string text)
    {
        // Waits until the dialog lists an item containing the text, ticks it, then confirms the
        // dialog.
        host.WaitForAssertion(() => host.FindAll(".mud-dialog .mud-checkbox").First(e => e.TextContent.Contains(text)).QuerySelector("input").Change(true));
        ClickButton(host, "確定");
    }

    static void ClickButton(Page page, string text) =>
        page.FindAll("button").First(e => e.TextContent.Trim() == text).Click();

    // Clicks a button of the dialog once it shows.
    static void Answer(Page host, string text) => host.WaitForAssertion(() => ClickButton(host, text));

    /// <summary>
    /// Waits until the table shows exactly count body rows.
    /// </summary>
    static void Rows(Page page, int count) => page.WaitForAssertion(() => Assert.Equal(count, page.FindAll("tbody tr").Count));

    /// <summary>
    /// Returns the input or textarea of the first field whose label starts with the given text.
    /// </summary>
    static AngleSharp.Dom.IElement Field(Page page, string label) =>
        page.FindAll(".mud-input-control").First(e => e.QuerySelector("label")?.TextContent.Trim().StartsWith(label) == true).QuerySelector("input, textarea");

    /// <summary>
    /// Route parameters for the editor: the product id and no sort label.
    /// </summary>
    static (string, object)[] DataRoute(Guid id) => new (string, object)[] { ("Id", id), ("SortLabel", null) };

    // Fills the basic tab of the editor of a new product.
    static async Task<IRenderedComponent<ProductData>> NewProduct(Page host, Guid? classId, string number, string name)
    {
        // The class is set through the cascader's ValueChanged with the id as a string. A null
        // classId leaves the cascader untouched, which lets the missing-class check be tested.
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

    static void Tab(Page page, string text) =>
        page.FindAll(".mud-tab").First(e => e.TextContent.Contains(text)).Click();

    // Clicks a table row into edit, runs edit with a finder of the row's current element, then
    // commits it.
    static void EditRow(Page page, int row, Action<Func<AngleSharp.Dom.IElement>> edit)
    {
        page.FindAll("tbody tr")[row].Click();
        // The row is looked up again on every use, because each change re-renders the table and an
        // element found earlier would be stale.
        edit(() => page.FindAll("tbody tr")[row]);
        page.FindAll("tbody tr")[row].QuerySelectorAll("button").First().Click();
    }

    /// <summary>
    /// Also returns host, the root render, which the tests search when they look for dialogs rather
    /// than searching T's own markup.
    /// </summary>
    static IRenderedComponent<T> Render<T>(BunitContext ctx, out Page host, params (string Name, object Value)[] parameters) where T : IComponent
        => AdminFixture.RenderPage<T>(ctx, out host, parameters);

    [Fact]
    public async Task List_opens_on_the_menu_url_and_filters_sorts_and_pages()
    {
        var prefix = NewName("列表");
        var cls = AddClass(Lcid);
        // Eleven inactive products, a to k, get SortBy from 200 down to 190, so k comes first.
        // linked and extra sort at 500 and 501, after all of them, and active is left out of the
        // default inactive view.
        for (var i = 0; i < 11; i++)
        {
            AddProduct(prefix + (char)('a' + i), sortBy: 200 - i);
        }
        AddProduct(prefix + "linked", sortBy: 500, classId: cls.ProductClassId);
        AddProduct(prefix + "extra", sortBy: 501, classId: cls.ProductClassId, ext: true);
        AddProduct(prefix + "active", active: true);

        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<ProductList>(ctx, ListRoute);
        void Shows(params string[] names) => page.WaitForAssertion(() => Assert.Equal(names.Select(e => prefix + e), Names(page)));
        Search(page, prefix);
        // Inactive ones by SortBy, ten a page; then page 2 by name and by name descending.
        Shows("k", "j", "i", "h", "g", "f", "e", "d", "c", "b");
        page.Find("button[aria-label='Next page']").Click();
        Shows("a", "linked", "extra");
        // Sorting by name keeps page 2. In ascending order the first ten are a, b, c, d, e, extra,
        // f, g, h, i, leaving j, k and linked. A second click sorts descending and leaves c, b and
        // a.
        page.FindAll(".mud-table-sort-label")[1].Click();
        Shows("j", "k", "linked");
        page.FindAll(".mud-table-sort-label")[1].Click();
        Shows("c", "b", "a");

        var cascader = page.FindComponent<Cascader<string>>();
        // Calling the cascader's selection handler with the class shows only the product whose
        // link is not IsExtClass; ticking 加底層 then shows only the IsExtClass one.
        await page.InvokeAsync(() => cascader.Instance.OnSelectedItemChanged(new[] { new CascaderItem(cls.ProductClassId.ToString(), "") }));
        Shows("linked");
        Check(page, "加底層", true);
        Shows("extra");
        Check(page, "加底層", false);
        // A null id clears the class filter; ticking 啟用 then lists the active products, which
        // among this prefix is only active.
        await page.InvokeAsync(() => cascader.Instance.OnSelectedItemChanged(new[] { new CascaderItem(null, "") }));
        Check(page, "啟用", true);
        Shows("active");
        AdminFixture.WaitForTables(page);

        // /products/2/0/@/{search}/@ opens on page 2, counted from 1, of that search.
        page = AdminFixture.RenderPage<ProductList>(ctx, ("CurrentPage", 2), ("SortLabel", "@"), ("searchString", prefix), ("ClassId", "@"));
        Shows("a", "linked", "extra");
        AdminFixture.WaitForTables(page);
    }

    [Fact]
    public async Task List_row_copies_deletes_and_toggles_a_product()
    {
        var name = NewName("單筆");
        var cls = AddClass(Lcid);
        // The product gets one desc, detail, image and SEO row, so the copy can be checked to
        // carry each of them.
        var product = AddProduct(name, classId: cls.ProductClassId);
        Add(new ProductDesc { ProductId = product.ProductId, ProductKey = product.ProductKey, DescContent = "說明" },
            new ProductDetail { ProductId = product.ProductId, ProductKey = product.ProductKey },
            new ProductImage { ProductId = product.ProductId, ProductKey = product.ProductKey },
            new ProductSeo { ProductId = product.ProductId, ProductKey = product.ProductKey, ProductMetaTitle = "SEO" });
        await using var ctx = _fixture.CreateContext();
        var page = Render<ProductList>(ctx, out var host, ListRoute);
        Search(page, name);
        Rows(page, 1);

        ClickButton(page, "產品複製");
        Rows(page, 2);
        var db = _fixture.NewDb();
        // The copy is named 複製 followed by the original name, sorts after the original and keeps
        // its class link.
        var copy = db.Product.Single(e => e.ProductName == "複製" + name);
        Assert.True(copy.SortBy > product.SortBy);
        Assert.Equal(cls.ProductClassId, db.ProductToClass.Single(e => e.ProductId == copy.ProductId).ProductClassId);
        Assert.Equal(("說明", "SEO"), (db.ProductDesc.Single(e => e.ProductKey == copy.ProductKey).DescContent, db.ProductSeo.Single(e => e.ProductKey == copy.ProductKey).ProductMetaTitle));
        // The copy has one detail row plus one image row under its new ProductKey, two in all.
        Assert.Equal(2, db.ProductDetail.Count(e => e.ProductKey == copy.ProductKey) + db.ProductImage.Count(e => e.ProductKey == copy.ProductKey));

        // Delete the copy: 取消 in the confirm dialog keeps it, 確定 removes it and its rows.
        page.FindAll("tbody tr")[1].QuerySelector("button.mud-icon-button").Click();
        Answer(host, "取消");
        page.FindAll("tbody tr")[1].QuerySelector("button.mud-icon-button").Click();
        Answer(host, "確定");
        // Only the original remains, and every row keyed to the copy is gone.
        page.WaitForAssertion(() => Assert.Equal(new[] { name }, Names(page)));
        Assert.False(db.Product.Any(e => e.ProductKey == copy.ProductKey) || db.ProductDetail.Any(e => e.ProductKey == copy.ProductKey)
            || db.ProductImage.Any(e => e.ProductKey == copy.ProductKey) || db.ProductToClass.Any(e => e.ProductId == copy.ProductId));

        // The switch makes the product active; the list of inactive ones then drops it.
        page.Find("tbody tr .mud-switch input").Click();
        Rows(page, 0);
        // Read through a new context, so the value comes from the database and not from a tracked
        // entity.
        Assert.True(_fixture.NewDb().Product.Single(e => e.ProductKey == product.ProductKey).IsActive);
        AdminFixture.WaitForTables(page);
    }

    [Fact]
    public async Task List_ticked_rows_toggle_copy_to_another_language_and_delete()
    {
        var prefix = NewName("多筆");
        AddProduct(prefix + "a");
        AddProduct(prefix + "b");
        var english = AddClass(new CultureInfo("en-US").LCID);
        await using var ctx = _fixture.CreateContext();
        var page = Render<ProductList>(ctx, out var host, ListRoute);
        Search(page, prefix);
        Rows(page, 2);

        // The header checkbox ticks every shown row, which here means both products of the prefix.
        page.Find("thead .mud-checkbox input").Change(true);
        ClickButton(page, "是否啟用");
        // Both products become active and so drop out of the default inactive view.
        Rows(page, 0);
        Assert.Equal(2, _fixture.NewDb().Product.Count(e => e.ProductName.StartsWith(prefix) && e.IsActive));

        // Switching to the active view brings both back for the copy.
        Check(page, "啟用", true);
        Rows(page, 2);
        page.Find("thead .mud-checkbox input").Change(true);
        ClickButton(page, "複製");
        host.WaitForElement(".mud-dialog");
        // The copy dialog takes a target culture, then a class of that language; its two selects
        // are told apart by their value types.
        await Choose(host, new CultureInfo("en-US"));
        await Choose(host, english.ProductClassId);
        ClickButton(host, "確認");
        Answer(host, "OK");
        var db = _fixture.NewDb();
        // Two copies exist in en-US, and each is linked to the English class.
        var copies = db.Product.Where(e => e.ProductName.StartsWith(prefix) && e.LCID == english.LCID).Select(e => e.ProductId).ToList();
        Assert.Equal(2, copies.Count);
        Assert.Equal(2, db.ProductToClass.Count(e => copies.Contains(e.ProductId) && e.ProductClassId == english.ProductClassId));

        // The 刪除 button must be gone before the rows are ticked again for deletion.
        page.WaitForAssertion(() => Assert.DoesNotContain(page.FindAll("button"), e => e.TextContent.Trim() == "刪除"));
        AdminFixture.WaitForTables(page);
        page.Find("thead .mud-checkbox input").Change(true);
        ClickButton(page, "刪除");
        Answer(host, "是");
        Rows(page, 0);
        // The originals in the current language are gone.
        Assert.False(db.Product.Any(e => e.ProductName.StartsWith(prefix) && e.LCID == Lcid));
        AdminFixture.WaitForTables(page);
    }

    [Fact]
    public async Task Editor_creates_a_product_reopens_it_and_goes_back_to_the_list()
    {
        var cls = AddClass(Lcid);
        var tag = NewName("標籤");
        // A tag in the current language for the editor's tag select.
        Add(new ProductTag { ProductTagName = tag, LCID = Lcid });
        var id = Guid.NewGuid();
        var number = NewName("新");
        await using var ctx = _fixture.CreateContext();
        Render<ProductData>(ctx, out var host, DataRoute(id));
        var page = await NewProduct(host, cls.ProductClassId, number, "新產品");
        Field(page, "建議售價").Change("99");
        var tags = page.FindComponent<MudSelect<string>>();
        // The tag select holds several values, so it is set through SelectedValuesChanged with a
        // set.
        await page.InvokeAsync(() => tags.Instance.SelectedValuesChanged.InvokeAsync(new HashSet<string> { tag }));
        ClickButton(page, "儲存");
        Answer(host, "OK");
        using (var db = _fixture.NewDb())
        {
            var product = db.Product.Single(e => e.ProductId == id);
            // Saving stores 建議售價 as SugesstPrice, copies the class name onto the product, links
            // the class and the tag, and uses the product name as the SEO title.
            Assert.Equal(("新產品", 99m, cls.ProductClassName), (product.ProductName, product.SugesstPrice, product.ProductClassName));
            Assert.Equal(cls.ProductClassId, db.ProductToClass.Single(e => e.ProductId == id).ProductClassId);
            Assert.Equal(tag, db.ProductToTag.Single(e => e.ProductId == id).ProductTag);
            Assert.Equal("新產品", db.ProductSeo.Single(e => e.ProductId == id).ProductMetaTitle);
            // Sets a quantity on the warehouse 0000 stock row the save created, so the reopened
            // editor can be shown to read stock from it.
            db.ProductStock.Single(e => e.ProductNo == number && e.WareHourseNo == "0000").CostQty = 7;
            db.SaveChanges();
        }

        // A second context renders the editor afresh, so every value comes from the database.
        await using var ctx2 = _fixture.CreateContext();
        var reopened = AdminFixture.RenderPage<ProductData>(ctx2, DataRoute(id));
        Assert.Equal(number, Field(reopened, "產品編號").GetAttribute("value"));
        Assert.Equal("新產品", Field(reopened, "產品名稱").GetAttribute("value"));
        Assert.Equal(cls.ProductClassId.ToString(), reopened.FindComponent<Cascader<string>>().Instance.Value);
        Assert.Equal(new[] { tag }, reopened.FindComponent<MudSelect<string>>().Instance.SelectedValues);
        Tab(reopened, "其他設定");
        reopened.WaitForAssertion(() => Assert.Equal("7", Field(reopened, "目前庫存").GetAttribute("value")));

        ClickButton(reopened, "返回");
        // 返回 navigates to list page 1 with every other segment empty.
        Assert.EndsWith("/products/1/0/@/@/@", ctx2.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task Editor_refuses_missing_fields_and_a_number_already_in_stock()
    {
        var cls = AddClass(Lcid);
        var taken = NewName("已有");
        // A stock row that already uses this number makes it taken.
        Add(new ProductStock { ProductNo = taken, WareHourseNo = "0000" });
        var id = Guid.NewGuid();
        await using var ctx = _fixture.CreateContext();
        Render<ProductData>(ctx, out var host, DataRoute(id));
        // The missing-class case must come first, because a null classId leaves the cascader as it
        // is and the later cases set a class. Each case refills the same editor, and its dialog is
        // dismissed before the next case.
        foreach (var (classId, number, name, message) in new[]
        {
            ((Guid?)null, "X1", "名", "未選擇產品類別"),
            (cls.ProductClassId, "", "名", "未填寫產品編號"),
            (cls.ProductClassId, "X1", "", "未填寫產品名稱"),
            (cls.ProductClassId, taken, "名", "已有此筆產品編號"),
        })
        {
            var page = await NewProduct(host, classId, number, name);
            ClickButton(page, "儲存");
            host.WaitForAssertion(() => Assert.Contains(message, host.Find(".mud-dialog").TextContent));
            ClickButton(host, "OK");
            host.WaitForAssertion(() => Assert.Empty(host.FindAll(".mud-dialog")));
        }
        // None of the refused saves created the product.
        Assert.False(_fixture.NewDb().Product.Any(e => e.ProductId == id));

        // A saved product moved to another class, the change confirmed, keeps its spec values
        // when its new number is refused.
        var product = AddProduct(NewName("換"), classId: cls.ProductClassId);
        // A spec value on the product, which must survive the refused save after the class change.
        Add(new ProducePriceSpecExt { ProductId = product.ProductId, ProducePriceSpecExtValue = "紅" });
        Render<ProductData>(ctx, out host, DataRoute(product.ProductId));
        ClickButton(await NewProduct(host, AddClass(Lcid).ProductClassId, taken, product.ProductName), "儲存");
        // 是 confirms the class change, the taken number is then refused, and the spec value must
        // still be stored.
        Answer(host, "是");
        host.WaitForAssertion(() => Assert.Contains("已有此筆產品編號", host.Find(".mud-dialog").TextContent));
        Assert.True(_fixture.NewDb().ProducePriceSpecExt.Any(e => e.ProductId == product.ProductId));
    }

    [Fact]
    public async Task Editor_images_are_added_from_the_library_uploaded_edited_and_deleted()
    {
        var product = AddProduct(NewName("圖"));
        var library = new ResourceImagesFiles { ResourceImagesFilesId = Guid.NewGuid(), Title = NewName("庫"), CreatedTime = DateTime.Now };
        Add(library);
        await using var ctx = _fixture.CreateContext();
        var page = Render<ProductData>(ctx, out var host, DataRoute(product.ProductId));
        Tab(page, "產品圖片");

        // Adding from the library links an existing ResourceImagesFiles row to the product.
        ClickButton(page, "加入圖片");
        PickInDialog(host, library.Title);
        Rows(page, 1);

        var name = NewName("up") + ".png";
        // An 8 by 6 PNG is encoded in memory and uploaded through InputFile.
        using (var bitmap = new SkiaSharp.SKBitmap(8, 6))
        {
            var png = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(png, name));
        }
        Rows(page, 2);
        var db = _fixture.NewDb();
        var uploaded = db.ResourceImagesFiles.Single(e => e.FileName == name);
        // The upload records the measured size and writes a file named PureFileName plus _1.png
        // under the products image folder of the source directory.
        Assert.Equal((8, 6), (uploaded.Width, uploaded.Height));
        Assert.True(File.Exists(Path.Combine(AdminFixture.SrcDir, "wwwroot/uploads/images/products", uploaded.PureFileName + "_1.png")));
        // Ordered by SortBy, the library image comes first and the upload second.
        Assert.Equal(new[] { library.ResourceImagesFilesId, uploaded.ResourceImagesFilesId },
            db.ProductImage.Where(e => e.ProductId == product.ProductId).OrderBy(e => e.SortBy).Select(e => e.ResourceImagesFilesId));

        EditRow(page, 0, row =>
        {
            // Inputs by position: 0 is the sort order, 2 the title and 3 the alt text; the switch
            // sets IsMain.
            row().QuerySelectorAll("input")[0].Change("30");
            row().QuerySelector(".mud-switch input").Change(true);
            row().QuerySelectorAll("input")[2].Change("標題");
            row().QuerySelectorAll("input")[3].Change("替代");
        });
        // With SortBy 30 the library image now sorts after the upload, so its row is the second
        // one.
        page.WaitForAssertion(() => Assert.Contains("標題", page.FindAll("tbody tr")[1].TextContent));
        var image = db.ProductImage.Single(e => e.ResourceImagesFilesId == library.ResourceImagesFilesId);
        Assert.Equal((30, true), (image.SortBy, image.IsMain));
        // The alt text is saved on the library file itself, not on the product's image link.
        Assert.Equal("替代", db.ResourceImagesFiles.Single(e => e.ResourceImagesFilesId == library.ResourceImagesFilesId).Alt);

        // Deleting the second row, the library image, removes its ProductImage link.
        page.FindAll("tbody tr")[1].QuerySelector("button.mud-icon-button").Click();
        Rows(page, 1);
        Assert.False(db.ProductImage.Any(e => e.ResourceImagesFilesId == library.ResourceImagesFilesId));
        AdminFixture.WaitForTables(page);
    }

    [Fact]
    public async Task Editor_files_of_a_type_are_added_edited_and_deleted()
    {
        var product = AddProduct(NewName("檔"));
        var file = new ResourceFiles { ResourceFilesId = Guid.NewGuid(), Title = NewName("型錄") };
        // A plain file (type 0) sorted 50 does not move the numbering of the catalogues.
        Add(file, new ProductFile { ProductId = product.ProductId, ResourceFilesId = file.ResourceFilesId, FileType = 0, SortBy = 50 });
        await using var ctx = _fixture.CreateContext();
        var page = Render<ProductFileUpload>(ctx, out var host, ("Id", product.ProductId));
        // The page opens on file type 0 and shows the plain file; choosing type 1 empties the
        // table.
        Rows(page, 1);
        await Choose(page, 1);
        Rows(page, 0);

        ClickButton(page, "加入檔案");
        PickInDialog(host, file.Title);
        Rows(page, 1);
        var db = _fixture.NewDb();
        // The first catalogue gets SortBy 10, although the type 0 file already sorts at 50, so
        // numbering runs within each type.
        Assert.Equal(10, db.ProductFile.Single(e => e.ProductId == product.ProductId && e.FileType == 1).SortBy);

        EditRow(page, 0, row =>
        {
            // Inputs by position: 1 is the sort order and 3 the title; the switch sets IsMain.
            row().QuerySelectorAll("input")[1].Change("20");
            row().QuerySelector(".mud-switch input").Change(true);
            row().QuerySelectorAll("input")[3].Change("目錄");
        });
        page.WaitForAssertion(() => Assert.Contains("目錄", page.Find("tbody tr").TextContent));
        var link = _fixture.NewDb().ProductFile.Single(e => e.ProductId == product.ProductId && e.FileType == 1);
        Assert.Equal((20, true), (link.SortBy, link.IsMain));

        page.Find("tbody tr button.mud-icon-button").Click();
        Rows(page, 0);
        // Only the type 0 row is left.
        Assert.Equal(new[] { 0 }, db.ProductFile.Where(e => e.ProductId == product.ProductId).Select(e => e.FileType));
        AdminFixture.WaitForTables(page);
    }

    [Fact]
    public async Task Editor_other_settings_descriptions_and_seo_are_stored_and_shown_again()
    {
        var product = AddProduct(NewName("設"));
        Add(new ProductStock { ProductNo = product.ProductNo, WareHourseNo = "0000" });
        await using var ctx = _fixture.CreateContext();
        // Calls to TinyMceGetValue for NowDesc return this HTML as the editor's content when the
        // description is saved.
        ctx.JSInterop.Setup<string>("TinyMceGetValue", "NowDesc").SetResult("<p>購物須知</p>");
        var page = Render<ProductData>(ctx, out var host, DataRoute(product.ProductId));

        Tab(page, "其他設定");
        Field(page, "安全庫存").Change("5");
        Field(page, "目前庫存").Change("50");
        page.Find(".mud-switch input").Change(true);
        // ShipType is a short, so Choose<short> reaches its select; Choose<int> on the description
        // tab picks DescType 2.
        await Choose(page, (short)2);
        ClickButton(page, "更新");
        Answer(host, "OK");
        Tab(page, "產品說明");
        await Choose(page, 2);
        ClickButton(page, "更新");
        Answer(host, "OK");
        Tab(page, "SEO設定");
        Field(page, "SEO標題").Change("標題");
        Field(page, "FB網址").Change("https://example.com/p");
        ClickButton(page, "更新");
        Answer(host, "OK");

        var db = _fixture.NewDb();
        var saved = db.Product.Single(e => e.ProductKey == product.ProductKey);
        // Each tab saves separately with its own 更新, and the stock quantity goes to the
        // ProductStock row, not to the product.
        Assert.Equal((5f, true, (short)2, true), (saved.SafeCostQty, saved.ZeroQtyBuy, saved.ShipType, saved.IsActive));
        Assert.Equal(50f, db.ProductStock.Single(e => e.ProductNo == product.ProductNo).CostQty);
        Assert.Equal("<p>購物須知</p>", db.ProductDesc.Single(e => e.ProductId == product.ProductId && e.DescType == 2).DescContent);
        Assert.Equal("https://example.com/p", db.ProductSeo.Single(e => e.ProductId == product.ProductId).ProductMetaOGUrl);

        await using var ctx2 = _fixture.CreateContext();
        var reopened = AdminFixture.RenderPage<ProductData>(ctx2, DataRoute(product.ProductId));
        Tab(reopened, "其他設定");
        Assert.Equal("50", Field(reopened, "目前庫存").GetAttribute("value"));
        Tab(reopened, "SEO設定");
        Assert.Equal("標題", Field(reopened, "SEO標題").GetAttribute("value"));
        Tab(reopened, "產品說明");
        await Choose(reopened, 2);
        // Reopening and picking DescType 2 pushes the stored HTML to the editor as the second
        // argument of TinyMceSetContent.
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
        // Only product and sameTag share the tag; the unrelated product shares neither the class
        // nor the tag.
        Add(new ProductToTag { ProductToTagId = Guid.NewGuid(), ProductId = product.ProductId, ProductTag = tag },
            new ProductToTag { ProductToTagId = Guid.NewGuid(), ProductId = sameTag.ProductId, ProductTag = tag });
        await using var ctx = _fixture.CreateContext();
        var page = AdminFixture.RenderPage<ProductData>(ctx, DataRoute(product.ProductId));
        Tab(page, "相關產品");
        ClickButton(page, "產品分類匯入");
        // Importing by class adds the other product in the class, and not the product itself.
        page.WaitForAssertion(() => Assert.Equal(new[] { sameClass.ProductName }, Names(page, 2)));
        ClickButton(page, "文字分類匯入");
        page.WaitForAssertion(() => Assert.Equal(new[] { sameClass.ProductName, sameTag.ProductName }, Names(page, 2)));
        // Importing again adds no product twice.
        ClickButton(page, "產品分類匯入");
        AdminFixture.WaitForTables(page);
        Assert.Equal(new[] { sameClass.ProductName, sameTag.ProductName }, Names(page, 2));

        // Deleting the first row removes sameClass, leaving sameTag as the only stored non-group
        // relation.
        page.Find("tbody tr button.mud-icon-button").Click();
        page.WaitForAssertion(() => Assert.Equal(new[] { sameTag.ProductName }, Names(page, 2)));
        Assert.Equal(new[] { sameTag.ProductId }, _fixture.NewDb().ProductsRelated.Where(e => e.ProductKey == product.ProductKey && !e.IsGroup).Select(e => e.RelatedProductId));
        AdminFixture.WaitForTables(page);
    }

    [Fact]
    public async Task Variants_are_added_with_spec_values_copied_priced_and_deleted()
    {
        // The two specs add two columns after the table's first twelve headers.
        var cls = AddClass(Lcid, "容量", "口味");
        var product = AddProduct(NewName("規"), classId: cls.ProductClassId);
        var serial = NewName("V");
        await using var ctx = _fixture.CreateContext();
        var page = Render<ProductSpec>(ctx, out var host, ("Id", product.ProductId));
        Assert.Equal(new[] { "容量", "口味" }, page.FindAll("thead th").Select(e => e.TextContent.Trim()).Skip(12).Take(2));

        // A serial equal to a product number is refused and the row goes.
        foreach (var (number, message) in new[] { (product.ProductNo, "規格編號不可跟產品編號重複"), (serial, null) })
        {
            // Adds a row and clicks it into edit, then types the serial and fills the last two
            // text inputs, the two spec values. The row's first button commits it.
            page.Find(".mud-table-toolbar button").Click();
            page.Find("tbody tr").Click();
            page.Find("tbody tr input").Input(number);
            page.FindAll("tbody tr input:not([type=color]):not([type=checkbox])")[^2].Change("500ml");
            page.FindAll("tbody tr input:not([type=color]):not([type=checkbox])")[^1].Change("無糖");
            page.Find("tbody tr button").Click();
            if (message != null)
            {
                host.WaitForAssertion(() => Assert.Contains(message, host.Find(".mud-dialog").TextContent));
                ClickButton(host, "OK");
                Rows(page, 0);
            }
        }
        var db = _fixture.NewDb();
        // Saving stores the detail with the serial, one value for each spec, and a stock row for
        // the serial.
        page.WaitForAssertion(() => Assert.Equal(serial, db.ProductDetail.Single(e => e.ProductId == product.ProductId).ProductSerNo));
        Assert.Equal(new[] { "500ml", "無糖" }, db.ProducePriceSpecExt.Where(e => e.ProductId == product.ProductId).OrderBy(e => e.ProducePriceSpecExtKey).Select(e => e.ProducePriceSpecExtValue));
        Assert.True(db.ProductStock.Any(e => e.ProductNo == serial));
        // Raising the standard price to 300 lets 同商品價格 be checked to copy it to every variant.
        db.Product.Single(e => e.ProductKey == product.ProductKey).StandardPrice = 300;
        db.SaveChanges();

        // Opened again, it shows the stored variant.
        page = Render<ProductSpec>(ctx, out host, ("Id", product.ProductId));
        Assert.Contains("無糖", page.Find("tbody tr").TextContent);
        ClickButton(page, "規格複製");
        Rows(page, 2);
        // Copying duplicates the variant together with its two spec values, four values in all.
        Assert.Equal(4, db.ProducePriceSpecExt.Count(e => e.ProductId == product.ProductId));
        ClickButton(page, "同商品價格");
        Answer(host, "是");
        // Column 8 is the price, and after confirming it is 300 on both rows.
        page.WaitForAssertion(() => Assert.All(Names(page, 8), e => Assert.Equal("300", e)));

        page.Find("tbody tr button.mud-icon-button").Click();
        Answer(host, "是");
        Rows(page, 1);
        // Deleting one variant also removes its spec values, leaving two.
        Assert.Equal(2, db.ProducePriceSpecExt.Count(e => e.ProductId == product.ProductId));
    }
}
