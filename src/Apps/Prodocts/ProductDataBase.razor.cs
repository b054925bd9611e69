/*
 * Backs an admin page that edits one product, chosen by Id, across tabs for basic data, images,
 * related products, descriptions and SEO. OnInitialized loads the stored product through SetData,
 * the SEO row through GetSeo and the image list through SetImages, or builds a blank form when Id
 * is not stored yet. TabChange keeps the other tabs closed until the basic data is saved. Every
 * method that writes creates its own BrabeTiaContext, while most display reads go through the
 * injected _context. Many writes are Z.EntityFramework.Plus batch Update and Delete calls, which
 * run in the database at once, mixed with tracked Add and RemoveRange calls that wait for
 * SaveChanges, so statement order decides when each change lands.
 */
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Core;
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MimeMapping;
using MudBlazor;
using Serilog;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Prodocts
{
    public partial class ProductDataBase : BaseComponent
    {
        #region variable

        /// <summary>
        /// Key of the product being edited, and also the key a new product is stored under, so one
        /// Id stands for one product whether it is stored yet or not.
        /// </summary>
        [Parameter] public Guid Id { get; set; } = Guid.Empty;

        /// <summary>
        /// CurrentPage, SoryType, ClassId, SortLabel and searchString carry the list's page, sort,
        /// class filter and search through this page so the way back can restore them.
        /// </summary>
        [Parameter] public int CurrentPage { get; set; }
        [Parameter] public int SoryType { get; set; }
        [Parameter] public string ClassId { get; set; }
        [Parameter] public string SortLabel { get; set; } = "";

        [Parameter] public string searchString { get; set; }

        /// <summary>
        /// Breadcrumb trail, filled once in OnInitialized from the common service.
        /// </summary>
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        protected AppSetting setting { get; set; }

        public Position Position { get; set; } = Position.Top;

        protected MudForm form = new MudForm();

        protected string[] errors = new string[] { };

        protected string value { get; set; } = "";

        /// <summary>
        /// Form model. SetData replaces it with an untracked copy from the database, or null when
        /// nothing is stored, and OnInitialized then builds a blank product. Its ProductClassId,
        /// StockQty and Tags are filled from their own tables, not from the product row.
        /// </summary>
        protected Product data { get; set; } = new Product();

        protected List<BrabeTia.Models.Products.Spec> specdata { get; set; } = new List<BrabeTia.Models.Products.Spec>();
        protected List<ProductDetail> productDetails { get; set; } = new List<ProductDetail>();
        protected string innersearchString = "";

        protected MudTable<ProductDetail> table;

        protected ProductDetail selectedData;
        protected bool success;

        protected MudTabs tabs;
        protected MudTabPanel DescPanel;
        protected MudTabPanel BasicPanel;

        /// <summary>
        /// Category of the product, looked up once in OnInitialized through its class link; stays
        /// null for a product without one.
        /// </summary>
        protected BrabeTia.Models.Products.ProductClass classdata { get; set; }
        #endregion variable

        #region base editor variables

        /// <summary>
        /// Description text for the current DescType; GetDesc sets it and hands it to the editor
        /// under the element name NowDesc.
        /// </summary>
        protected string NowDesc { get; set; } = "";

        #endregion base editor variables

        //----------------------------------------------------

        #region image
        protected List<ProductImage> productImages { get; set; } = new List<ProductImage>();
        /// <summary>
        /// Image table component; the image methods call SetImages and then ReloadServerData on it,
        /// so both the list and the server-paged table are refreshed.
        /// </summary>
        protected MudTable<ProductImage> imgtable;
        protected ProductImage selectedImgData;

        /// <summary>
        /// Image group that the image table shows and that uploads and picks are filed under. It
        /// starts at 0, and each change needs SetImages and a table reload, as ImageTypeChanged
        /// does.
        /// </summary>
        protected int ImageType { get; set; }

        #endregion image
        //-------------------------------------------------

        #region relateds
        protected MudTable<ProductsRelated> relatedTable;
        #endregion relateds
        //----------------------------------------
        #region base intialize

        protected override void OnInitialized()
        {
            // The class lookup takes the first ProductToClass link, so a product linked to several
            // classes shows only one of them.
            setting = _settingService.GetSetting();
            var subData = _context.ProductToClass.Where(e => e.ProductId == Id).FirstOrDefault();
            if (subData != null)
            {
                classdata = _context.ProductClass.Where(e => e.ProductClassId == subData.ProductClassId).FirstOrDefault();
            }
            // SetData must run before the null check below: it leaves data null only when the
            // product is not stored, which is the case that needs a blank form.
            SetData();
            GetSeo();

            if (data == null)
            {
                // A new product goes to the end of the sort order: with a highest stored SortBy of
                // 30 the blank form gets 40.
                var sortBy = _context.Product.OrderByDescending(e => e.SortBy).Select(e => e.SortBy).FirstOrDefault();
                sortBy += 10;
                data = new Product
                {
                    ProductId = Id,
                    EnableSpec = true,
                    SortBy = sortBy,
                    LCID = CultureInfo.CurrentCulture.LCID
                };
            }
            SetImages();

            items = _commonService.GetBreadcrumbItem(56);
            // Opened with only the Id, the router leaves the list's values 0 and null; 返回 then
            // needs page 1 and "@" (an empty segment to the list) to match a list route.
            CurrentPage = Math.Max(CurrentPage, 1);
            SortLabel = string.IsNullOrEmpty(SortLabel) ? "@" : SortLabel;
            searchString = string.IsNullOrEmpty(searchString) ? "@" : searchString;
            ClassId = string.IsNullOrEmpty(ClassId) ? "@" : ClassId;
            base.OnInitialized();
        }

        /// <summary>
        /// Loads the product of Id into data with its category, stock and tags. A product not
        /// stored yet leaves data null, or keeps the form already made for this Id.
        /// </summary>
        protected void SetData()
        {
            // A fresh context from the factory, read with AsNoTracking, so the product is not
            // tracked and edits to data reach the database only through the save methods.
            using var context = _dbContextFactory.CreateDbContext();
            var product = context.Product.AsNoTracking().Where(e => e.ProductId == Id).FirstOrDefault();
            if (product == null)
            {
                // When the row is missing, a form already built for this same Id, which is a new
                // product being filled in, is kept. Any other form is dropped so that
                // OnInitialized builds a fresh one.
                data = data?.ProductId == Id ? data : null;
                return;
            }
            // The class is the first link's id as a string and the quantity is the CostQty of the
            // first stock row with the same ProductNo. The tags are all tag texts, so a product
            // with no links gets a null class and an empty tag list.
            product.ProductClassId = context.ProductToClass.Where(e => e.ProductId == Id).Select(e => e.ProductClassId.ToString()).FirstOrDefault();
            product.StockQty = context.ProductStock.Where(e => e.ProductNo == product.ProductNo).Select(e => e.CostQty).FirstOrDefault();
            product.Tags = context.ProductToTag.Where(e => e.ProductId == Id).Select(e => e.ProductTag).ToList();
            data = product;
        }

        protected void SetImages()
        {
            // Inner join on the resource file, so an image link whose file row is missing does not
            // appear. Only links of this product in the current ImageType are read, ordered by
            // SortBy.
            var query = from a in _context.ProductImage
                        join b in _context.ResourceImagesFiles
                           on a.ResourceImagesFilesId equals b.ResourceImagesFilesId
                        where a.ProductId == Id && a.ImageType == ImageType
                        select new ProductImage
                        {
                            ResourceImagesFilesId = b.ResourceImagesFilesId,
                            ProductId = a.ProductId,
                            ProductImageKey = a.ProductImageKey,
                            ProductImageId = a.ProductImageId,
                            ImageType = a.ImageType,
                            SortBy = a.SortBy,
                            LoadPath = b.LoadPath,
                            FileContent = b.FileContent,
                            LCID = b.LCID,
                            IsMain = a.IsMain
                        };
            productImages = query.OrderBy(e => e.SortBy).ToList();
        }

        /// <summary>
        /// Runs on every tab switch; the index parameter is not read, and the active panel is
        /// checked instead.
        /// </summary>
        protected async Task TabChange(int i)
        {

            using var context = _dbContextFactory.CreateDbContext();
            // Any tab other than basic data needs the product stored, because SaveDesc and SaveSeo
            // read its ProductKey. An unsaved product gets a message asking to save the basic data
            // first and is sent back to the basic panel.
            if (!tabs.ActivePanel.Equals(BasicPanel))
            {
                if (!context.Product.Where(e => e.ProductId == Id).Any())
                {
                    await _dialogService.ShowMessageBox("", "請先儲存基本資料再做其他動作", "OK");
                    tabs.ActivatePanel(BasicPanel, false);
                    return;
                }
            }

            // The description panel reloads the editor with the stored text; any other panel
            // unloads the editor through the page's script function.
            if (tabs.ActivePanel.Equals(DescPanel))
            {
                await GetDesc();
            }
            else
            {
                await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
            }
        }

        #endregion base intialize

        /// <summary>
        /// Saves the basic-data form. Class, number and name are checked in that order, and the
        /// first gap stops the save with a message before anything is read.
        /// </summary>
        protected async Task Save()
        {
            var user = _userService.getCurrentUser();
            using var context = new BrabeTiaContext(_dbOptions);

            if (string.IsNullOrEmpty(data.ProductClassId))
            {
                await _dialogService.ShowMessageBox("錯誤", "未選擇產品類別", "OK");
                return;
            }

            if (string.IsNullOrEmpty(data.ProductNo))
            {
                await _dialogService.ShowMessageBox("錯誤", "未填寫產品編號", "OK");
                return;
            }

            if (string.IsNullOrEmpty(data.ProductName))
            {
                await _dialogService.ShowMessageBox("錯誤", "未填寫產品名稱", "OK");
                return;
            }

            try
            {
                // hasProductNo tells whether any stock row already uses the typed ProductNo, and
                // hasProduct whether this Id is stored; together they decide between insert and
                // update.
                var hasProductNo = context.ProductStock.AsNoTracking().Where(e => e.ProductNo == data.ProductNo).Any();
                var hasProduct = context.Product.AsNoTracking().Where(e => e.ProductId == Id).FirstOrDefault();
                // The list shows, sorts and links the category by the name and key kept on the
                // product.
                var productClass = context.ProductClass.AsNoTracking().Where(e => e.ProductClassId == Guid.Parse(data.ProductClassId)).FirstOrDefault() ?? new BrabeTia.Models.Products.ProductClass();

                // New product: the number must not be used by any stock row. The product, its
                // first stock row and its class link are tracked Adds, so SaveChangesAsync further
                // down writes all three together.
                if (hasProduct == null)
                {
                    if (hasProductNo)
                    {
                        await _dialogService.ShowMessageBox("失敗", "已有此筆產品編號", "OK", options: new DialogOptions() { NoHeader = true });
                        return;
                    }
                    context.Product.Add(new Product
                    {
                        ProductId = Id,
                        ProductNo = data.ProductNo,
                        ShowImage = data.ShowImage,
                        SugesstPrice = data.SugesstPrice,
                        StandardPrice = data.StandardPrice,
                        SafeCostQty = data.SafeCostQty,
                        ShipResourceId = data.ShipResourceId,
                        ShipWays = data.ShipWays,
                        NoThisPrd = data.NoThisPrd,
                        NoThisPrdDays = data.NoThisPrdDays,
                        NoThisPrdDesc = data.NoThisPrdDesc,
                        SpecInfo = data.SpecInfo,
                        EnableSpec = data.EnableSpec,
                        InfoIamge = data.InfoIamge,
                        VideoUrl = data.VideoUrl,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        IsActive = data.IsActive,
                        LastUpdateBy = user.UserInfoId,
                        ProductDesc = data.ProductDesc,
                        ProductName = data.ProductName,
                        ProductClassName = productClass.ProductClassName,
                        ProductClassKey = productClass.ProductClassKey,
                        LastUpdateTime = DateTime.Now,
                        IsOnSale = data.IsOnSale,
                        IsNew = data.IsNew,
                        SortBy = data.SortBy,
                        LCID = CultureInfo.CurrentCulture.LCID,
                        BarCode = data.BarCode,
                        QRCode = data.QRCode,
                        UrlProductName = data.UrlProductName,
                        ShipType = data.ShipType,
                        ShipPay = data.ShipPay,
                        ZeroQtyBuy = data.ZeroQtyBuy
                    });
                    // The starting quantity comes from the form's StockQty.
                    context.ProductStock.Add(new ProductStock
                    {
                        ProductNo = data.ProductNo,
                        WareHourseNo = "0000",
                        CostQty = data.StockQty,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LastUpdateTime = DateTime.Now,
                        LastUpdateBy = user.UserInfoId
                    });

                    if (!string.IsNullOrEmpty(data.ProductClassId))
                    {
                        context.ProductToClass.Add(new ProductToClass
                        {
                            ProductClassId = Guid.Parse(data.ProductClassId),
                            ProductId = this.Id
                        });
                    }
                }
                else
                {
                    // Existing product. The current link is read through the injected _context.
                    // Both sides of the comparison are lowered because Guid.ToString gives
                    // lowercase, while the form's string may not.
                    var subData = _context.ProductToClass.Where(e => e.ProductId == Id).FirstOrDefault();
                    if (subData != null)
                    {
                        if (subData.ProductClassId.ToString().ToLower() != data.ProductClassId.ToLower())
                        {
                            // Only the 是 button returns true; a null or false result stops the
                            // save before any write.
                            var result = await _dialogService.ShowMessageBox("確認", "分類不同，將刪除原本產品下規格，確認更換分類?", "是", "", "否", options: new DialogOptions() { NoHeader = true });

                            if (result == null || result == false)
                            {
                                await _dialogService.ShowMessageBox("通知", "取消儲存!", "OK", options: new DialogOptions() { NoHeader = true });
                                return;
                            }

                            // Changing the class removes all price-spec rows of the product,
                            // because specs belong to a class. They are only marked here and go at
                            // SaveChangesAsync below, so a save refused before it keeps them.
                            context.ProducePriceSpecExt.RemoveRange(context.ProducePriceSpecExt.Where(e => e.ProductId.Equals(Id)));
                        }
                    }

                    // A changed ProductNo must be unused by any stock row, and a stock row for the
                    // new number is then added with the form's quantity. The stock row of the old
                    // number is left as it was.
                    if (hasProduct.ProductNo != data.ProductNo)
                    {
                        if (hasProductNo)
                        {
                            await _dialogService.ShowMessageBox("失敗", "已有此筆產品編號", "OK", options: new DialogOptions() { NoHeader = true });
                            return;
                        }

                        context.ProductStock.Add(new ProductStock
                        {
                            ProductNo = data.ProductNo,
                            WareHourseNo = "0000",
                            CostQty = data.StockQty,
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            LastUpdateTime = DateTime.Now,
                            LastUpdateBy = user.UserInfoId
                        });
                    }

                    // Batch update: it runs in the database right here, before SaveChangesAsync,
                    // so the product row is already changed if a later step throws. CreatedBy,
                    // CreatedTime and LCID are not in the list and keep their stored values.
                    context.Product.Where(e => e.ProductId == Id).Update(e => new Product
                    {
                        ProductId = Id,
                        ProductNo = data.ProductNo,
                        ShowImage = data.ShowImage,
                        SugesstPrice = data.SugesstPrice,
                        StandardPrice = data.StandardPrice,
                        SafeCostQty = data.SafeCostQty,
                        ShipResourceId = data.ShipResourceId,
                        ShipWays = data.ShipWays,
                        NoThisPrd = data.NoThisPrd,
                        NoThisPrdDays = data.NoThisPrdDays,
                        NoThisPrdDesc = data.NoThisPrdDesc,
                        SpecInfo = data.SpecInfo,
                        EnableSpec = data.EnableSpec,
                        InfoIamge = data.InfoIamge,
                        VideoUrl = data.VideoUrl,
                        IsActive = data.IsActive,
                        LastUpdateBy = user.UserInfoId,
                        ProductDesc = data.ProductDesc,
                        ProductName = data.ProductName,
                        ProductClassName = productClass.ProductClassName,
                        ProductClassKey = productClass.ProductClassKey,
                        LastUpdateTime = DateTime.Now,
                        IsOnSale = data.IsOnSale,
                        IsNew = data.IsNew,
                        SortBy = data.SortBy,
                        BarCode = data.BarCode,
                        QRCode = data.QRCode,
                        UrlProductName = data.UrlProductName,
                        ShipType = data.ShipType,
                        ShipPay = data.ShipPay,
                        ZeroQtyBuy = data.ZeroQtyBuy
                    });

                    // Also runs at once, on every stock row with the form's ProductNo. When the
                    // number has just changed, the new row is still only a tracked Add, so this
                    // matches no row and the quantity comes from that Add instead.
                    context.ProductStock.Where(e => e.ProductNo == data.ProductNo).Update(e => new ProductStock
                    {
                        CostQty = data.StockQty
                    });

                    // Adds a class link when the product has none; otherwise every existing link
                    // of the product is pointed at the selected class at once.
                    if (!context.ProductToClass.Where(e => e.ProductId == Id).Any())
                    {
                        if (!string.IsNullOrEmpty(data.ProductClassId))
                        {
                            context.ProductToClass.Add(new ProductToClass
                            {
                                ProductClassId = Guid.Parse(data.ProductClassId),
                                ProductId = this.Id
                            });
                        }
                    }
                    else
                    {
                        var classid = Guid.Parse(data.ProductClassId);
                        context.ProductToClass.Where(e => e.ProductId == Id).Update(e => new ProductToClass
                        {
                            ProductClassId = classid
                        });
                    }
                }

                // Writes the tracked Adds and the spec RemoveRange. Tags are then replaced as a
                // whole: the batch Delete drops all tag links at once, and each tag in the form is
                // inserted again with a new key.
                await context.SaveChangesAsync();
                context.ProductToTag.Where(e => e.ProductId.Equals(Id)).Delete();
                context.SaveChanges();

                // No tags, or an empty list, leaves the product with no tag links.
                if (data.Tags != null && data.Tags.Count() > 0)
                {
                    foreach (var item in data.Tags)
                    {
                        context.ProductToTag.Add(new ProductToTag { ProductId = this.Id, ProductTag = item, ProductToTagId = Guid.NewGuid() });
                    }
                    context.SaveChanges();
                }

                // SEO fields are saved together with the basic data, from the productSeo that
                // GetSeo loaded.
                await SaveSeo();

                await _dialogService.ShowMessageBox("完成", "已儲存!", "OK", options: new DialogOptions() { NoHeader = true });
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as one generic failure message.
                Log.Error(ex, "");
                StateHasChanged();
                await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK", options: new DialogOptions() { NoHeader = true });
                return;
            }
            finally
            {
                // Every exit from the try block, including the duplicate-number and
                // cancelled-class refusals, reloads data from the database, so the form then shows
                // the stored values. A product not stored yet keeps its form, because its
                // ProductId matches Id.
                SetData();
            }
        }

        /// <summary>
        /// The parameter hides the data field; here it is the chosen image group.
        /// </summary>
        protected void ImageTypeChanged(int data)
        {
            ImageType = data;
            SetImages();
            imgtable.ReloadServerData();
        }

        /// <summary>
        /// An empty selection keeps the current ImageType and only reloads.
        /// </summary>
        protected void SelectedValuesChanged(IEnumerable<int> data)
        {
            if (data.Count() > 0)
                ImageType = data.First();

            SetImages();
            imgtable.ReloadServerData();
        }

        /// <summary>
        /// Server callback of the image table. It filters this product's links in the current
        /// ImageType and joins each one to its file for size, alt, title and paths. The result is
        /// ordered by SortBy and handed with the table state to ToMudTableDataAsync.
        /// </summary>
        protected async Task<TableData<ProductImage>> ServerReload(TableState state, CancellationToken token)
        {
            IQueryable<ProductImage> query = _context.ProductImage.Where(e => e.ImageType == ImageType);

            var result = (from a in query
                          join b in _context.ResourceImagesFiles
                             on a.ResourceImagesFilesId equals b.ResourceImagesFilesId
                          where a.ProductId == Id
                          orderby a.SortBy
                          select new ProductImage
                          {
                              SortBy = a.SortBy,
                              Alt = b.Alt,
                              Height = b.Height,
                              LoadPath = b.LoadPath,
                              ResourceImagesFilesId = a.ResourceImagesFilesId,
                              Title = b.Title,
                              Width = b.Width,
                              Extenstion = b.Extenstion,
                              PureFileName = b.PureFileName,
                              PureLoadPath = b.PureLoadPath,
                              IsMain = a.IsMain,
                              ProductId = a.ProductId,
                              ProductKey = a.ProductKey,
                              ProductImageId = a.ProductImageId,
                              ProductImageKey = a.ProductImageKey,
                              ImageType = a.ImageType
                          }).AsQueryable();

            await Task.Run(() => { });
            return await result.ToMudTableDataAsync(state);
        }

        /// <summary>
        /// Removes only the link between product and image, matched by ProductImageKey; the
        /// resource file row and the file on disk are not touched.
        /// </summary>
        protected void DeleteImage(ProductImage data)
        {
            try
            {
                using var context = new BrabeTiaContext(_dbOptions);
                // The batch Delete runs at once; the SaveChanges after it has nothing tracked to
                // write.
                context.ProductImage.Where(e => e.ProductImageKey == data.ProductImageKey).Delete();
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
            }
            finally
            {
                // Whether or not the delete failed, the list and the table are refreshed.
                SetImages();
                imgtable.ReloadServerData();
            }
        }

        /// <summary>
        /// Writes back the row being edited in the image table. IsMain and SortBy go to the product
        /// link, and Title and Alt go to the file row, which every link to that file reads.
        /// </summary>
        protected async Task SaveImage(MouseEventArgs mouseEventArgs)
        {
            using var context = new BrabeTiaContext(_dbOptions);

            var user = _userService.getCurrentUser();
            context.ProductImage.Where(e => e.ProductImageKey == selectedImgData.ProductImageKey).Update(e => new ProductImage
            {
                IsMain = selectedImgData.IsMain,
                SortBy = selectedImgData.SortBy
            });

            context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == selectedImgData.ResourceImagesFilesId).Update(e => new ResourceImagesFiles
            {
                Title = selectedImgData.Title,
                Alt = selectedImgData.Alt
            });

            await context.SaveChangesAsync();
            SetImages();
            await imgtable.ReloadServerData();
        }

        /// <summary>
        /// Uploads at most ten of the chosen files. Each file is checked, copied to memory, written
        /// under the web root's product image folder, measured and thumbnailed. It is then recorded
        /// as a file row plus a link row under the current ImageType. A problem with one file shows
        /// a message and the loop moves to the next file.
        /// </summary>
        protected async Task ProductUploadFiles(InputFileChangeEventArgs e)
        {
            try
            {
                var user = _userService.getCurrentUser();

                foreach (var file in e.GetMultipleFiles(e.FileCount).Take(10))
                {
                    using var context = new BrabeTiaContext(_dbOptions);
                    var fileName = Path.GetFileName(file.Name);
                    // A name already used by any file row is refused, whichever product that row
                    // belongs to.
                    var ResFile = context.ResourceImagesFiles.Where(e => e.FileName == fileName);
                    if (ResFile.Count() > 0)
                    {
                        await _dialogService.ShowMessageBox("", file.Name + "檔案名稱重複", "OK");
                        continue;
                    }

                    var resourceimagefiles = new ResourceImagesFiles
                    {
                        ResourceImagesFilesId = Guid.NewGuid(),
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LastUpdatedBy = user.UserInfoId,
                        LastUpdatedTime = DateTime.Now,
                        ProductId = this.Id
                    };

                    var info = new FileInfo(fileName);
                    // Reading more than Constants.MaxUploadSize bytes from this stream throws, and
                    // the catch below turns that into a skipped file.
                    var stream = file.OpenReadStream(Constants.MaxUploadSize);
                    try
                    {
                        MemoryStream ms = new MemoryStream();
                        await stream.CopyToAsync(ms);
                        resourceimagefiles.FileContent = ms.ToArray();
                        resourceimagefiles.FileName = fileName;
                        await stream.DisposeAsync();
                        ms = null;
                    }
                    catch (Exception exx)
                    {
                        Log.Error(exx, "");
                        await stream.DisposeAsync();
                        await _dialogService.ShowMessageBox("", "失敗", "OK");
                        continue;
                    }
                    stream = null;
                    // The extension comes from the last dot and the pure name from the first. For
                    // photo.v2.jpg the extension is jpg, PureFileName is photo, and the thumbnail
                    // below is named photo_1.jpg.
                    resourceimagefiles.Extenstion = info.Extension.Replace(".", "");
                    resourceimagefiles.ContentType = MimeUtility.GetMimeMapping(resourceimagefiles.FileName);
                    var nameParts = fileName.Split('.');
                    resourceimagefiles.PureFileName = nameParts[0];

                    // Target folder is the web root plus RealyPath, Constants.OtherPath and
                    // images/products/, created on first use.
                    resourceimagefiles.PureLoadPath = resourceimagefiles.RealyPath + Constants.OtherPath + @"images/products/";
                    if (!Directory.Exists(_webHostEnvironment.WebRootPath + resourceimagefiles.RealyPath + Constants.OtherPath + @"images/products/"))
                    {
                        Directory.CreateDirectory(_webHostEnvironment.WebRootPath + resourceimagefiles.RealyPath + Constants.OtherPath + @"images/products/");
                    }
                    string path = _webHostEnvironment.WebRootPath + resourceimagefiles.RealyPath + Constants.OtherPath + @"images/products/" + resourceimagefiles.FileName;
                    // The write path must stay inside that folder. baseFolder ends with a
                    // separator, and fullPath must start with it and be longer, so an empty name
                    // or one that resolves elsewhere is refused before anything is written.
                    var baseFolder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(_webHostEnvironment.WebRootPath + resourceimagefiles.RealyPath + Constants.OtherPath + @"images/products/")) + Path.DirectorySeparatorChar;
                    var fullPath = Path.GetFullPath(path);
                    if (string.IsNullOrEmpty(fileName) || !fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase) || fullPath.Length <= baseFolder.Length)
                    {
                        await _dialogService.ShowMessageBox("", "失敗", "OK");
                        continue;
                    }
                    resourceimagefiles.LoadPath = resourceimagefiles.RealyPath + Constants.OtherPath + @"images/products/" + resourceimagefiles.FileName;

                    // The bytes go to disk first, and decoding reads them back for width and
                    // height. When SKBitmap.Decode returns null, reading Width throws, and the
                    // catch below skips the file.
                    File.WriteAllBytes(path, resourceimagefiles.FileContent);
                    var bitmap = SKBitmap.Decode(new SKFileStream(path));
                    try
                    {
                        resourceimagefiles.Width = bitmap.Width;
                        resourceimagefiles.Height = bitmap.Height;
                        _imageService.MakeThumbnail(_webHostEnvironment.WebRootPath + resourceimagefiles.RealyPath + Constants.OtherPath + @"images/products/", resourceimagefiles.FileName, 0.5F,
                            _webHostEnvironment.WebRootPath + resourceimagefiles.RealyPath + Constants.OtherPath + @"images/products/",
                            nameParts[0] + "_1." + resourceimagefiles.Extenstion);

                        resourceimagefiles.SavePath = path;

                        context.ResourceImagesFiles.Add(resourceimagefiles);
                        context.SaveChanges();

                        // The next SortBy is 10 above the highest of all this product's images,
                        // across every ImageType, read through the injected _context.
                        var sortby = _context.ProductImage.Where(e => e.ProductId == Id).OrderByDescending(e => e.SortBy).Select(e => e.SortBy).FirstOrDefault();
                        sortby += 10;

                        var ProKey = _context.Product.Where(e => e.ProductId.Equals(Id)).Select(e => e.ProductKey).FirstOrDefault();

                        context.ProductImage.Add(new ProductImage
                        {
                            ResourceImagesFilesId = resourceimagefiles.ResourceImagesFilesId,
                            ProductId = this.Id,
                            ProductImageId = Guid.NewGuid(),
                            ProductKey = ProKey,
                            ImageType = ImageType,
                            SortBy = sortby
                        });
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "");
                        await _dialogService.ShowMessageBox("", "失敗", "OK");
                        continue;
                    }
                    finally
                    {
                        // The bitmap is disposed on every path, including the continue in the
                        // catch.
                        bitmap?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-file handlers end the whole batch, and files saved before
                // that stay. The finally still refreshes the list and the table.
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
            finally
            {
                SetImages();
                await imgtable.ReloadServerData();
            }
        }

        /// <summary>
        /// Links images already in the library instead of uploading them. FileDialog opens for
        /// images with multi-select, and each returned item's FolderId becomes the
        /// ResourceImagesFilesId of a new link under the current ImageType.
        /// </summary>
        protected async Task OpenImageDiag()
        {
            var parameters = new DialogParameters();
            parameters.Add("FileType", "image");
            parameters.Add("FromType", 1);
            parameters.Add("IsMultiSelect", true);

            var dialog = _dialogService.Show<FileDialog>("選擇圖片", parameters, options: new DialogOptions { CloseButton = true });
            var result = await dialog.Result;

            // A cancelled dialog writes nothing but still refreshes the list and the table.
            if (!result.Canceled)
            {
                var FoldersList = result.Data as List<Folders>;

                using var context = new BrabeTiaContext(_dbOptions);
                var ProKey = await _context.Product.Where(e => e.ProductId.Equals(Id)).Select(e => e.ProductKey).FirstOrDefaultAsync();
                // SortBy continues from the highest value within the current ImageType and steps
                // by 10 per pick: with 30 stored and three picks, the new links get 40, 50 and 60.
                var sortby = await _context.ProductImage.Where(e => e.ProductId.Equals(Id) && e.ImageType == ImageType).OrderByDescending(e => e.SortBy).Select(e => e.SortBy).FirstOrDefaultAsync();
                sortby += 10;

                foreach (var item in FoldersList)
                {
                    context.ProductImage.Add(new ProductImage
                    {
                        ResourceImagesFilesId = item.FolderId,
                        ProductId = this.Id,
                        ProductImageId = Guid.NewGuid(),
                        ProductKey = ProKey,
                        ImageType = ImageType,
                        SortBy = sortby
                    });
                    sortby += 10;
                }
                await context.SaveChangesAsync();
            }

            SetImages();
            await imgtable.ReloadServerData();
        }

        /// <summary>
        /// Appends related-product rows built by the product service from the classes this product
        /// is linked to; tagIds holds class ids here. Nothing is written when the product is not
        /// stored.
        /// </summary>
        protected void ImportByClass()
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                var proData = context.Product.Where(e => e.ProductId == Id).FirstOrDefault();
                if (proData != null)
                {
                    var tagIds = context.ProductToClass.Where(e => e.ProductId == proData.ProductId).Select(e => e.ProductClassId).ToList();
                    var newData = _productService.GetProductsRelatedByClass(proData.ProductId, proData.ProductKey, tagIds, false);
                    context.ProductsRelated.AddRange(newData);
                    context.SaveChanges();
                }
            }

            relatedTable.ReloadServerData();
        }

        /// <summary>
        /// Works like ImportByClass, but builds the rows from the product's tag texts.
        /// </summary>
        protected void ImportByTag()
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                var proData = context.Product.Where(e => e.ProductId == Id).FirstOrDefault();
                if (proData != null)
                {
                    var tags = context.ProductToTag.Where(e => e.ProductId == Id).Select(e => e.ProductTag).ToList();
                    var newData = _productService.GetProductsRelatedByTags(proData.ProductId, proData.ProductKey, tags, false);
                    context.ProductsRelated.AddRange(newData);
                    context.SaveChanges();
                }
            }

            relatedTable.ReloadServerData();
        }

        /// <summary>
        /// Related table callback. Without a stored product it returns an empty TableData;
        /// otherwise the service's related list for the ProductKey is paged with the table state.
        /// </summary>
        protected async Task<TableData<ProductsRelated>> RelatedServerReload(TableState state, CancellationToken token)
        {
            var data = _context.Product.Where(e => e.ProductId == Id).FirstOrDefault();
            if (data == null)
            {
                return new TableData<ProductsRelated>();
            }

            var query = _productService.GetProductsRelatedList(data.ProductKey, false);
            return await query.ToMudTableDataAsync(state);
        }

        /// <summary>
        /// Deletes one related row by its key at once, then reloads the table.
        /// </summary>
        protected void DeleteRelated(ProductsRelated data)
        {
            using var context = new BrabeTiaContext(_dbOptions);
            context.ProductsRelated.Where(e => e.ProductsRelatedKey == data.ProductsRelatedKey).Delete();
            context.SaveChanges();
            relatedTable.ReloadServerData();
        }

        #region desc

        /// <summary>
        /// Selects which description the editor shows and saves; DescValueChange and
        /// SelectedValuesChanged2 set it, and each change reloads the editor.
        /// </summary>
        protected int DescType { get; set; }

        protected async Task DescValueChange(int data)
        {
            DescType = data;
            await GetDesc();
        }

        /// <summary>
        /// An empty selection keeps DescType and only reloads.
        /// </summary>
        protected async Task SelectedValuesChanged2(IEnumerable<int> data)
        {
            if (data.Count() > 0)
                DescType = data.First();

            await GetDesc();
        }

        protected async Task GetDesc()
        {
            // Reads the first text stored for this product and DescType. A missing or empty text
            // becomes "", so the editor always gets a string.
            NowDesc = _context.ProductDesc.Where(e => e.ProductId == Id && e.DescType == DescType).Select(e => e.DescContent).FirstOrDefault();

            if (string.IsNullOrEmpty(NowDesc))
            {
                NowDesc = "";
            }
            // The short delay and the re-render come before the script calls. The editor is then
            // unloaded, loaded again and given the text, in that order, so the content goes into
            // the newly loaded editor.
            await Task.Delay(1);

            StateHasChanged();
            await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
            await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
            await _jSRuntime.InvokeVoidAsync("TinyMceSetContent", "NowDesc", NowDesc);
        }

        /// <summary>
        /// Saves the editor's current content for the chosen DescType. The text is read from the
        /// editor through script rather than from NowDesc.
        /// </summary>
        protected async Task SaveDesc()
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                try
                {
                    var value = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "NowDesc");
                    var user = _userService.getCurrentUser();
                    // A missing row is inserted first, with ProductKey taken from data, and saved
                    // at once so the batch update below finds it. The update then sets the text on
                    // every row of this product and type.
                    if (context.ProductDesc.Where(e => e.ProductId == Id && e.DescType == DescType).Count() <= 0)
                    {
                        context.ProductDesc.Add(new ProductDesc
                        {
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            ProductDescId = Guid.NewGuid(),
                            ProductKey = data.ProductKey,
                            DescType = DescType,
                            ProductId = this.Id
                        });
                        context.SaveChanges();
                    }
                    context.ProductDesc.Where(e => e.ProductId == Id && e.DescType == DescType).Update(e => new ProductDesc
                    {
                        LastUpdateBy = user.UserInfoId,
                        LastUpdateTime = DateTime.Now,
                        DescContent = value
                    });

                    await context.SaveChangesAsync();
                    await _dialogService.ShowMessageBox("完成", "已儲存!", "OK", options: new DialogOptions() { NoHeader = true });
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "");
                    await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK", options: new DialogOptions() { NoHeader = true });
                    StateHasChanged();
                }
            }
        }

        #endregion desc

        #region seo

        /// <summary>
        /// SEO fields bound to the form. GetSeo sets it from the stored row, or makes a new object
        /// whose ProductSeoId SaveSeo uses when it first inserts the row.
        /// </summary>
        protected ProductSeo productSeo { get; set; }

        protected void GetSeo()
        {
            productSeo = _context.ProductSeo.Where(e => e.ProductId.Equals(Id)).FirstOrDefault();
            if (productSeo == null)
            {
                productSeo = new ProductSeo
                {
                    ProductSeoId = Guid.NewGuid()
                };
            }
        }

        /// <summary>
        /// Saves the stock and shipping fields of the form. When the safety quantity is below the
        /// stock, the product is switched on: SafeCostQty 5 with StockQty 12 sets IsActive to true,
        /// while 5 with 5 leaves IsActive as stored.
        /// </summary>
        protected async Task SaveOthers()
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                try
                {
                    var user = _userService.getCurrentUser();
                    if (data.SafeCostQty < data.StockQty)
                    {
                        context.Product.Where(e => e.ProductId.Equals(Id)).Update(e => new Product
                        {
                            IsActive = true
                        });
                    }
                    // Like the other batch updates, these run at once; the SaveChangesAsync below
                    // has nothing tracked to write.
                    context.Product.Where(e => e.ProductId.Equals(Id)).Update(e => new Product
                    {
                        SafeCostQty = data.SafeCostQty,
                        ZeroQtyBuy = data.ZeroQtyBuy,
                        ShipPay = data.ShipPay,
                        ShipType = data.ShipType
                    });
                    // Stock rows are matched by the form's ProductNo, which SetData loaded from
                    // the stored product.
                    context.ProductStock.Where(e => e.ProductNo.Equals(data.ProductNo)).Update(e => new ProductStock
                    {
                        CostQty = data.StockQty
                    });
                    await context.SaveChangesAsync();
                    await _dialogService.ShowMessageBox("完成", "已儲存!", "OK", options: new DialogOptions() { NoHeader = true });
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "");
                    await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK", options: new DialogOptions() { NoHeader = true });
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Shows the outcome of SaveSeo and, on success, reloads productSeo from the database.
        /// </summary>
        protected async Task OnSaveSeo()
        {
            if (await SaveSeo())
            {
                await _dialogService.ShowMessageBox("完成", "已儲存!", "OK", options: new DialogOptions() { NoHeader = true });
                GetSeo();
                StateHasChanged();
            }
            else
            {
                await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK", options: new DialogOptions() { NoHeader = true });
            }
        }

        /// <summary>
        /// Insert-then-update. When no SEO row exists, one is added with the id from productSeo and
        /// the product's key and saved, so the batch update below has a row for the eight meta
        /// fields. Any error returns false.
        /// </summary>
        protected async Task<bool> SaveSeo()
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                try
                {
                    var user = _userService.getCurrentUser();

                    var hasData = context.ProductSeo.AsNoTracking().Where(e => e.ProductId == Id).FirstOrDefault();
                    if (hasData == null)
                    {
                        // First throws when the product is not stored, so SEO for an unsaved
                        // product returns false.
                        var prdData = context.Product.Where(e => e.ProductId == Id).First();

                        context.ProductSeo.Add(new ProductSeo
                        {
                            ProductSeoId = productSeo.ProductSeoId,
                            ProductKey = prdData.ProductKey,
                            ProductId = this.Id
                        });
                        await context.SaveChangesAsync();
                    }

                    context.ProductSeo.Where(e => e.ProductId == Id).Update(e => new ProductSeo
                    {
                        ProductMetaDesc = productSeo.ProductMetaDesc,
                        ProductMetaKeyWord = productSeo.ProductMetaKeyWord,
                        ProductMetaOGDesc = productSeo.ProductMetaOGDesc,
                        ProductMetaOGimage = productSeo.ProductMetaOGimage,
                        ProductMetaOGTitle = productSeo.ProductMetaOGTitle,
                        ProductMetaOGType = productSeo.ProductMetaOGType,
                        ProductMetaOGUrl = productSeo.ProductMetaOGUrl,
                        ProductMetaTitle = productSeo.ProductMetaTitle
                    });

                    await context.SaveChangesAsync();
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "");
                    return false;
                }
            }
        }

        #endregion seo
    }
}
