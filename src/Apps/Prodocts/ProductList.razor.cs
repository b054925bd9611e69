/*
 * Admin product list page whose MudTable loads rows on the server: ServerReload turns the route
 * values, search text, category, extra-class switch and active switch into one filtered, sorted,
 * paged query for the current culture. Each filter handler stores its new value, clears
 * selectedItems and asks the table to reload, so checked keys never outlive the page they came
 * from. selectedItems holds ProductKey values from row checkboxes and drives the batch actions:
 * flip active state, copy to another culture and delete. Single-row actions switch, copy or delete
 * one product, each on a short-lived context, then reload the table.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.Products;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using System.Globalization;
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using System.Web;
using Serilog;
using Z.EntityFramework.Plus;
#nullable enable
namespace BrabeTia.Admin.Apps.Prodocts
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/products")]
    [Route("/products/{CurrentPage:int}")]
    [Route("/products/{CurrentPage:int}/{SoryType:int}")]
    [Route("/products/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    [Route("/products/{CurrentPage:int}/{SoryType:int}/{SortLabel}/{searchString}")]
    [Route("/products/{CurrentPage:int}/{SoryType:int}/{SortLabel}/{searchString}/{ClassId}")]
    public partial class ProductList : BaseComponent
    {
        
        /// <summary>
        /// One-based page from the route; ServerReload overwrites it from the pager on each load.
        /// </summary>
        [Parameter] public int CurrentPage { get; set; } = 1;
        /// <summary>
        /// 1 means descending; any other value sorts ascending.
        /// </summary>
        [Parameter] public int SoryType { get; set; }
        /// <summary>
        /// Empty means order by SortBy; otherwise one of the column names handled in ServerReload's
        /// switch.
        /// </summary>
        [Parameter] public string SortLabel { get; set; } = "";
        [Parameter] public string searchString { get; set; }
        [Parameter] public string ClassId { get; set; } = Guid.Empty.ToString();
        /// <summary>
        /// Initial page size; ServerReload pages with state.PageSize from the table.
        /// </summary>
        protected int RowsPerPage = 10;
        /// <summary>
        /// ProductKey values of checked rows; IsAllChecked and AddAllId compare it with Products,
        /// the rows of the page now shown.
        /// </summary>
        protected List<int> selectedItems = new List<int>();
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// Rows of the current page only, replaced on each ServerReload.
        /// </summary>
        protected List<Product> Products = new List<Product>();
        /// <summary>
        /// Matched against ProductToClass.IsExtClass when a category filter is set.
        /// </summary>
        protected bool IsAddNextLevel { get; set; }
        /// <summary>
        /// Rows are shown only when their IsActive equals this value, so the default false lists
        /// inactive products.
        /// </summary>
        protected bool IsActive { get; set; }
        protected MudText MudText;
        protected MudTable<Product> table;
        protected UserInfo user;
        protected bool visible;

        /// <summary>
        /// Target category for CopyMuti; reset whenever the target culture changes.
        /// </summary>
        protected Guid selectedClassId = Guid.Empty;
        protected CultureInfo selectedCultureInfo = CultureInfo.CurrentCulture;
        /// <summary>
        /// Categories of selectedCultureInfo, ordered by SortBy.
        /// </summary>
        protected List<BrabeTia.Models.Products.ProductClass> productClassList = new List<BrabeTia.Models.Products.ProductClass>();

        /// <summary>
        /// Server callback of the MudTable: builds the query, counts it, takes one page and stores
        /// that page in Products.
        /// </summary>
        protected async Task<TableData<Product>> ServerReload(TableState state, CancellationToken token)
        {
            IQueryable<Product> IQProducts;
            using (var _context = _dbContextFactory.CreateDbContext())
            {
                // Only products whose LCID matches the current culture are listed.
                IQProducts = _context.Product.AsNoTracking().Where(e => e.LCID == CultureInfo.CurrentCulture.LCID);
                if (!string.IsNullOrEmpty(searchString))
                {
                    // Both sides are lowered, so "Cup" finds "Blue cup".
                    IQProducts = IQProducts.Where(e => e.ProductName.ToLower().Contains(searchString.ToLower()));
                }
                // On the routes without {ClassId} the router leaves ClassId null, so this filter
                // runs only once a category is chosen in the cascader or given in the route. It
                // is skipped when ClassId is "", which happens after "@" in the route or a
                // cascader item with a null Value.
                if (!string.IsNullOrEmpty(ClassId))
                {
                    // ClassId is parsed as a Guid inside the query, so it must hold Guid text
                    // here.
                    var productToClasses = _context.ProductToClass.Where(e => e.ProductClassId == Guid.Parse(ClassId) && e.IsExtClass == IsAddNextLevel);
                    // productToClasses is not run on its own; it is composed into this query as a
                    // subquery on ProductId.
                    IQProducts = IQProducts.Where(e => productToClasses.Select(e => e.ProductId).Contains(e.ProductId));
                }
                // The active filter is applied on every load, with or without search or category.
                IQProducts = IQProducts.Where(e => e.IsActive == IsActive);
                IQueryable<Product> IQFilter;
                // A sort chosen on the column headers takes over from the route's sort.
                if (!string.IsNullOrEmpty(state.SortLabel))
                {
                    // When the header sort is cleared (SortDirection.None), SortLabel becomes
                    // empty and the order falls back to SortBy.
                    SortLabel = state.SortDirection == SortDirection.None ? "" : state.SortLabel;
                    SoryType = state.SortDirection == SortDirection.Descending ? 1 : 0;
                }
                // Example: header "ProductName" descending gives SortLabel "ProductName" and
                // SoryType 1, so the switch below takes OrderByDescending on ProductName.
                if (string.IsNullOrEmpty(SortLabel))
                {
                    if(SoryType == 1)
                        IQFilter = IQProducts.OrderByDescending(e => e.SortBy);
                    else
                        IQFilter = IQProducts.OrderBy(e => e.SortBy);
                    
                }
                else
                {
                    switch (SortLabel)
                    {
                        case "ProductNo":
                            if (SoryType == 1)
                                IQFilter = IQProducts.OrderByDescending(e => e.ProductNo);
                            else
                                IQFilter = IQProducts.OrderBy(e => e.ProductNo);
                            break;
                        case "ProductName":
                            if (SoryType == 1)
                                IQFilter = IQProducts.OrderByDescending(e => e.ProductName);
                            else
                                IQFilter = IQProducts.OrderBy(e => e.ProductName);
                            break;
                        case "ProductClassName":
                            if (SoryType == 1)
                                IQFilter = IQProducts.OrderByDescending(e => e.ProductClassName);
                            else
                                IQFilter = IQProducts.OrderBy(e => e.ProductClassName);
                            break;
                        case "ClickedTimes":
                            if (SoryType == 1)
                                IQFilter = IQProducts.OrderByDescending(e => e.ClickedTimes);
                            else
                                IQFilter = IQProducts.OrderBy(e => e.ClickedTimes);
                            break;
                        // An unknown label, such as one typed into the route, sorts by SortBy like
                        // the empty label.
                        default:
                            if (SoryType == 1)
                                IQFilter = IQProducts.OrderByDescending(e => e.SortBy);
                            else
                                IQFilter = IQProducts.OrderBy(e => e.SortBy);
                            break;
                    }
                }
                
                // Counted before Skip/Take so TotalItems is the full filtered count the pager
                // needs.
                int NumRow = IQFilter.Count();
                // The pager's page (from 0) becomes CurrentPage (from 1). Page 3 with PageSize 10
                // skips 20 rows and takes 10.
                CurrentPage = state.Page + 1;
                Products = IQFilter.Skip((CurrentPage - 1) * state.PageSize).Take(state.PageSize).ToList();
                // The query has already run through ToList, so the rows stay valid after the
                // context is disposed.
                return await Task.FromResult(new TableData<Product>() { TotalItems = NumRow, Items = Products });
            }
        }

        /// <summary>
        /// Cascader callback: items is the chosen path, and its last entry is the deepest category
        /// picked.
        /// </summary>
        private Task OnItemChanged(BootstrapBlazor.Components.CascaderItem[] items)
        {
            ClassId = items[items.Length - 1].Value ?? "";
            selectedItems.Clear();
            table.ReloadServerData();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Switches the category filter between ordinary and extra class links.
        /// </summary>
        protected void AddNextLevel(bool data)
        {
            IsAddNextLevel = data;
            selectedItems.Clear();
            table.ReloadServerData();
        }

        /// <summary>
        /// Switches the list between active and inactive products.
        /// </summary>
        protected void CheckChange(bool data)
        {
            IsActive = data;
            selectedItems.Clear();
            table.ReloadServerData();
        }

        /// <summary>
        /// Runs once per component instance, before the first table load.
        /// </summary>
        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(56);
            user = _userService.getCurrentUser();
            // Category options for the cascader, in the current culture.
            Items = _optionsService.GetProductClassOptions(false, true, CultureInfo.CurrentCulture.LCID);
            // "@" holds an empty slot in the route so later segments can still be given.
            if (!string.IsNullOrEmpty(searchString) && searchString == "@")
            {
                searchString = "";
            }
            if (!string.IsNullOrEmpty(ClassId) && ClassId == "@")
            {
                ClassId = "";
            }
            using (var _context = _dbContextFactory.CreateDbContext())
            {
                // The copy target list starts in the current culture; ChangeCultureInfo reloads it
                // for another one.
                productClassList = _context.ProductClass.Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).OrderBy(e => e.SortBy).ToList();
                base.OnInitialized();
            }
        }

        /// <summary>
        /// Opens the edit page with a fresh Guid as the new product's id.
        /// </summary>
        protected async Task Add()
        {
            await Task.Run(() =>
            {
                // Neither forces a full page load nor replaces the history entry.
                _navigation.NavigateTo("/products/data/" + Guid.NewGuid().ToString(), false, false);
            });
        }

        protected void OnSearch(string text)
        {
            searchString = text;
            selectedItems.Clear();
            table.ReloadServerData();
        }

        /// <summary>
        /// Flips the active state of one product from its row switch.
        /// </summary>
        protected async Task swChange(Product data)
        {
            try
            {
                using (var context = new BrabeTiaContext(_dbOptions))
                {
                    // This bulk Update runs on the local context and writes at once without
                    // SaveChanges. The value is the inverse of data.IsActive as read when the
                    // switch was clicked.
                    context.Product.Where(e => e.ProductKey == data.ProductKey)
                                          .Update(e => new Product()
                                          {
                                              IsActive = !data.IsActive
                                          });
                    context.SaveChanges();
                    await table.ReloadServerData();
                }
                   
            }catch(Exception e)
            {
                // Any failure is logged and reported in a message box; the table is not reloaded
                // on that path.
                Log.Error(e, "");
                await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK");
                StateHasChanged();
            }
            // Runs on success and failure alike.
            selectedItems.Clear();
        }

        /// <summary>
        /// Copies a product and its class links, descriptions, details, images and SEO rows under
        /// new ids, placing the copy after all others by SortBy.
        /// </summary>
        protected async Task CopyProduct(Product data)
        {
            try
            {
               
                using (var _newcontext = new BrabeTiaContext(_dbOptions)){
                    
                    // Reads the largest SortBy over all products through the shared _context,
                    // across cultures, and adds 10: a largest value of 250 gives the copy 260.
                    var SortBy = _context.Product.OrderByDescending(e => e.SortBy).Select(e => e.SortBy).FirstOrDefault() + 10;
                    Guid newProductId = Guid.NewGuid();
                    // Read without tracking, so after its keys change Add treats it as a new row.
                    Product newProduct = _newcontext.Product.AsNoTracking().Where(e => e.ProductId == data.ProductId).FirstOrDefault();
                    // A key of 0 lets the database assign the new ProductKey on insert.
                    newProduct.ProductKey = 0;
                    newProduct.ProductId = newProductId;
                    newProduct.ProductName = "複製" + newProduct.ProductName;
                    newProduct.CreatedTime = DateTime.Now;
                    newProduct.LastUpdateTime = DateTime.Now;
                    newProduct.CreatedBy = user.UserInfoId;
                    newProduct.LastUpdateBy = user.UserInfoId;
                    newProduct.SortBy = SortBy;
                    _newcontext.Product.Add(newProduct);
                    // This first save is needed so newProduct.ProductKey holds the generated key
                    // before the child rows below copy it.
                    _newcontext.SaveChanges();
                    //ProductToClass
                    var newProductToClasses = _newcontext.ProductToClass.AsNoTracking()
                        .Where(e => e.ProductId == data.ProductId).ToList();
                    // Class links join on ProductId only, so the new Guid is enough for them.
                    foreach (ProductToClass newProductToClass in newProductToClasses)
                    {
                        newProductToClass.ProductId = newProductId;
                        newProductToClass.ProductToClassKey = 0;
                    }
                    _newcontext.AddRange(newProductToClasses);
                    // The child tables are read by the source ProductKey and rewritten with both
                    // the new key and the new Guid.
                    var newProductDescs = _newcontext.ProductDesc.AsNoTracking()
                        .Where(e => e.ProductKey == data.ProductKey).ToList();
                    foreach (ProductDesc newProductDesc in newProductDescs)
                    {
                        newProductDesc.ProductDescKey = 0;
                        newProductDesc.ProductDescId = Guid.NewGuid();
                        newProductDesc.ProductId = newProductId;
                        newProductDesc.ProductKey = newProduct.ProductKey;
                        newProductDesc.CreatedTime = DateTime.Now;
                        newProductDesc.LastUpdateTime = DateTime.Now;
                        newProductDesc.CreatedBy = user.UserInfoId;
                        newProductDesc.LastUpdateBy = user.UserInfoId;
                    }
                    _newcontext.ProductDesc.AddRange(newProductDescs);
                    var newProductDetails = _newcontext.ProductDetail.AsNoTracking()
                        .Where(e => e.ProductKey == data.ProductKey).ToList();
                    foreach (ProductDetail newProductDetail in newProductDetails)
                    {
                        newProductDetail.ProductDetailKey = 0;
                        newProductDetail.ProductDetailId = Guid.NewGuid();
                        newProductDetail.ProductId = newProductId;
                        newProductDetail.ProductKey = newProduct.ProductKey;
                        newProductDetail.CreatedTime = DateTime.Now;
                        newProductDetail.LastUpdateTime = DateTime.Now;
                        newProductDetail.CreatedBy = user.UserInfoId;
                        newProductDetail.LastUpdateBy = user.UserInfoId;
                    }
                    _newcontext.ProductDetail.AddRange(newProductDetails);
                    var newProductImages = _newcontext.ProductImage.AsNoTracking()
                        .Where(e => e.ProductKey == data.ProductKey).ToList();
                    foreach (ProductImage newProductImage in newProductImages)
                    {
                        newProductImage.ProductImageKey = 0;
                        newProductImage.ProductImageId = Guid.NewGuid();
                        newProductImage.ProductKey = newProduct.ProductKey;
                        newProductImage.ProductId = newProductId;
                    }
                    _newcontext.ProductImage.AddRange(newProductImages);
                    var newProductSeos = _newcontext.ProductSeo.AsNoTracking()
                        .Where(e => e.ProductKey == data.ProductKey).ToList();
                    foreach (var newProductSeo in newProductSeos)
                    {
                        newProductSeo.ProductSeoKey = 0;
                        newProductSeo.ProductSeoId = Guid.NewGuid();
                        newProductSeo.ProductKey = newProduct.ProductKey;
                        newProductSeo.ProductId = newProductId;
                    }
                    _newcontext.ProductSeo.AddRange(newProductSeos);
                    // All copied child rows are inserted in this second save.
                    _newcontext.SaveChanges();
                }
                
            }
            catch (Exception e)
            {
                // Any exception during the copy is logged and shown; selection is cleared and the
                // table reloads either way.
                Log.Error(e, "");
                await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK");
            }
            selectedItems.Clear();
            await table.ReloadServerData();

            
        }

        /// <summary>
        /// Same flow as OnItemChanged, with the category id passed in directly.
        /// </summary>
        protected void DoChangeState(string ClassId)
        {
            this.ClassId = ClassId;
            selectedItems.Clear();
            table.ReloadServerData();
        }
        /// <summary>
        /// Deletes one product and its related rows after the confirm dialog.
        /// </summary>
        protected async Task Delete(Product data)
        {
            // Returning on Canceled leaves the selection and the table untouched.
            var result = await _dialogService.Show<DeleteConfirmDialog>().Result;

            if (result.Canceled)
            {
                return;
            }
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                // These bulk Deletes run at once; some tables are matched by ProductKey and others
                // by ProductId, as each table links to Product.
                context.Product.Where(e => e.ProductKey == data.ProductKey).Delete();
                context.ProductDetail.Where(e => e.ProductKey == data.ProductKey).Delete();
                context.ProductToClass.Where(e => e.ProductId == data.ProductId).Delete();
                context.ProductToExtClass.Where(e => e.ProductKey == data.ProductKey).Delete();
                context.ProductToTag.Where(e => e.ProductId == data.ProductId).Delete();
                context.ProductImage.Where(e => e.ProductId == data.ProductId).Delete();
                context.ProductDesc.Where(e => e.ProductId == data.ProductId).Delete();
                context.SaveChanges();
            }
            selectedItems.Clear();
            await table.ReloadServerData();
        }

        



        /// <summary>
        /// Drives each row checkbox.
        /// </summary>
        protected bool IsChecked(int productKey)
        {
            return selectedItems.Contains(productKey);
        }
        /// <summary>
        /// Toggles one key in or out of the selection.
        /// </summary>
        protected void AddId(int key)
        {
            if (selectedItems.Where(e => e == key).Count() > 0)
            {
                selectedItems.Remove(key);
            }
            else
            {
                selectedItems.Add(key);
            }
        }
        /// <summary>
        /// False on an empty page or empty selection; true only when every row of the current page
        /// is checked.
        /// </summary>
        protected bool IsAllChecked()
        {
            return selectedItems.Count() > 0 && selectedItems.Count() == Products.Count();
        }
        /// <summary>
        /// Checking selects every row on the current page only; unchecking clears the selection.
        /// </summary>
        protected void AddAllId(bool data)
        {
            if (data)
            {
                selectedItems.Clear();
                foreach (var item in Products)
                {
                    selectedItems.Add(item.ProductKey);
                }
            }
            else
            {
                selectedItems.Clear();
            }
        }
        /// <summary>
        /// Flips each selected product on its own, so a mix is swapped both ways: active A and
        /// inactive B become inactive A and active B.
        /// </summary>
        protected async Task ActivityMuti()
        {
            try
            {
                using (var _context = new BrabeTiaContext(_dbOptions))
                {
                    // Rows are loaded with tracking, so SaveChanges writes each changed IsActive.
                    foreach (var item in _context.Product.Where(e => selectedItems.Contains(e.ProductKey)).ToList())
                    {
                        item.IsActive = !item.IsActive;
                    }
                    _context.SaveChanges();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "");
                await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK");
            }
            selectedItems.Clear();
            await table.ReloadServerData();
        }

        /// <summary>
        /// Picks the target culture for CopyMuti.
        /// </summary>
        protected void ChangeCultureInfo(CultureInfo cultureInfo)
        {
            // A category chosen for the old culture is dropped because the list below is replaced.
            selectedClassId = Guid.Empty;
            selectedCultureInfo = cultureInfo;
            productClassList = _context.ProductClass.Where(e => e.LCID == selectedCultureInfo.LCID).OrderBy(e => e.SortBy).ToList();
        }

        /// <summary>
        /// Copies the selected products into selectedCultureInfo under selectedClassId, then shows
        /// the service's result message.
        /// </summary>
        protected async Task CopyMuti()
        {
            // Matches the selected keys against _context.Product to get the Product entities the
            // copy service takes.
            var ids = selectedItems.Join(_context.Product,
                a => a,
                b => b.ProductKey,
                (a, b) => b).ToHashSet();
            var successResult =  _copyCultureService.CopyProducts(selectedCultureInfo, ids, selectedClassId);
            await _dialogService.ShowMessageBox(successResult.Header, successResult.DefaultMessage,
            "OK", null, null, new DialogOptions() { NoHeader = true });
            // Resets visible once the result message is closed.
            visible = false;
            selectedItems.Clear();
            await table.ReloadServerData();
        }

        /// <summary>
        /// Deletes every selected product and its related rows after a yes/no prompt.
        /// </summary>
        protected async Task DeleteMuti()
        {
            var result = await _dialogService.ShowMessageBox(
            "確認",
            "是否刪除",
            yesText: "是",
            noText: "",
            cancelText: "否", new DialogOptions() { NoHeader = true });
            // Only an explicit yes (true) deletes; cancel or dismiss skips to clearing the
            // selection.
            if(result == true)
            {
                using (var context = new BrabeTiaContext(_dbOptions))
                {
                    // ProductIds are read before the Product rows go, since the tables matched by
                    // ProductId need them and they can no longer be looked up afterwards.
                    var deleteId = context.Product.Where(e => selectedItems.Contains(e.ProductKey)).Select(e => e.ProductId).ToList();
                    context.Product.Where(e => selectedItems.Contains(e.ProductKey)).Delete();
                    context.ProductDetail.Where(e => selectedItems.Contains(e.ProductKey)).Delete();
                    context.ProductToExtClass.Where(e => selectedItems.Contains(e.ProductKey)).Delete();
                    context.ProductToClass.Where(e => deleteId.Contains(e.ProductId)).Delete();
                    context.ProductToTag.Where(e => deleteId.Contains(e.ProductId)).Delete();
                    context.ProductImage.Where(e => deleteId.Contains(e.ProductId)).Delete();
                    context.ProductDesc.Where(e => deleteId.Contains(e.ProductId)).Delete();
                    context.SaveChanges();
                }
            }
            selectedItems.Clear();
            await table.ReloadServerData();
        }

        /// <summary>
        /// Builds public links: Type 0 gives the product page, Type 1 the category page, and any
        /// other Type an empty string.
        /// </summary>
        protected string GetUrl(Product item, int Type)
        {
            var url = "";
            if(Type == 0)
            {
                string productNameKey = item.CleanProductName;
                // UrlProductName wins when set; otherwise CleanProductName is used.
                if (!string.IsNullOrEmpty(item.UrlProductName))
                {
                    productNameKey = item.UrlProductName;
                }
                // Example: ProductKey 12 with UrlProductName "red cup" gives
                // "/public/product/12/red+cup/0/0", since UrlEncode turns the space into "+".
                url = $"/public/product/{item.ProductKey}/{HttpUtility.UrlEncode(productNameKey)}/0/0";
            }else if(Type == 1)
            {
                string productClassNameKey = item.ProductClassName;
                // Uses the product's own category key and name, URL-encoded like the product name.
                url = $"/public/products/{item.ProductClassKey}/{HttpUtility.UrlEncode(productClassNameKey)}";
            }
            return url;
        }
    }
}
