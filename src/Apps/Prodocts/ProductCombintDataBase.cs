/*
 * Backs a Blazor admin page that edits one product group, chosen by the Id route parameter, across
 * tabs for basic data, images, descriptions, SEO, related products and member items. OnInitialized
 * loads or prepares the group, its class link, SEO row and item list. Later handlers mostly open
 * their own BrabeTiaContext, write, and then reload the table or list on screen. Many writes use
 * Z.EntityFramework.Plus batch Update and Delete, which run against the database at once, so only
 * Add calls wait for the SaveChanges that follows. Most child rows need the saved group's
 * ProductGroupKey, and TabChange keeps other tabs closed until the group exists.
 */
using BrabeTia.Models.Products;
using MudBlazor;
using System.Globalization;
using BrabeTia.Models.WebSites;
using BrabeTia.Models.Core;
using MimeMapping;
using BrabeTia.Shares.Shared;
using BrabeTia.Common;
using BrabeTia;
using BrabeTia.Context;
using BrabeTia.Exts;
using Serilog;
using Z.EntityFramework.Plus;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SkiaSharp;
using System.Linq.Expressions;

namespace BrabeTia.Admin.Apps.Prodocts
{
    public partial class ProductCombintDataBase : BaseComponent
    {
        /// <summary>
        /// Key of the group being edited; the queries and child rows in this component are scoped
        /// by it, and Save inserts a new group under this same value when no row has it yet.
        /// </summary>
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;

        /// <summary>
        /// Kept for building the way back to the list; OnInitialized swaps an empty value for "@",
        /// as it does for searchString and ClassId.
        /// </summary>
        [Parameter]
        public string SortLabel { get; set; } = "";

        [Parameter]
        public int CurrentPage { get; set; }

        [Parameter]
        public int SoryType { get; set; }

        [Parameter]
        public string ClassId { get; set; }

        [Parameter]
        public string searchString { get; set; }

        /// <summary>
        /// Breadcrumb trail, filled from the common service with entry 57 in OnInitialized.
        /// </summary>
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        protected bool success;

        protected MudForm form = new MudForm();

        protected string[] errors = { };
        /// <summary>
        /// TabChange compares the active panel with BasicPanel and DescPanel, so these references
        /// must be bound to the rendered tabs before a tab switch.
        /// </summary>
        protected MudTabs tabs;
        protected MudTabPanel DescPanel;
        protected MudTabPanel BasicPanel;
        public Position Position { get; set; } = Position.Top;
        protected string value { get; set; } = "";
        /// <summary>
        /// The group being edited: SetData fills it, and when that leaves it null OnInitialized
        /// builds an unsaved one. Save, SaveOthers and the name-change hook read their values from
        /// it.
        /// </summary>
        protected ProductGroup data { get; set; } = new ProductGroup();
        /// <summary>
        /// Runs once when the page opens: loads class options, the group's class link into
        /// classdata, the group itself or a fresh one, its SEO row, its items and the breadcrumb
        /// trail, in that order.
        /// </summary>
        protected override void OnInitialized()
        {
            // "@" stands for an empty segment of the list's route, so 返回 builds a URL it matches.
            SortLabel = string.IsNullOrEmpty(SortLabel) ? "@" : SortLabel;
            searchString = string.IsNullOrEmpty(searchString) ? "@" : searchString;
            ClassId = string.IsNullOrEmpty(ClassId) ? "@" : ClassId;
            Items = _optionsService.GetProductClassOptions(false, false,
         CultureInfo.CurrentCulture.LCID);
            // Only the first link row is read, so a group linked to several classes shows just one
            // of them here.
            var subData = _context.ProductGroupToClass.Where(e => e.ProductGroupId == Id)
                 .FirstOrDefault();
            if (subData != null)
            {
                classdata = _context.ProductClass.Where(e => e.ProductClassId == subData.ProductClassId)
                        .FirstOrDefault();
            }
            SetData();
            if (data == null)
            {
                // A new group sorts after every group of the current culture: the highest SortBy
                // plus 10, so a highest value of 30 gives 40.
                var SortBy = _context.ProductGroup
                .OrderByDescending(e => e.SortBy)
                .Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).Select(e => e.SortBy)
                .FirstOrDefault() + 10;
                data = new ProductGroup
                {
                    ProductGroupId = Id,
                    SortBy = SortBy,
                    LCID = CultureInfo.CurrentCulture.LCID,
                };
            }
            GetProductGroupSeo();
            ReFreshGroupItem();
            items = _commonService.GetBreadcrumbItem(57);
            base.OnInitialized();
        }
        /// <summary>
        /// Class the group is linked to, looked up through the first ProductGroupToClass row; stays
        /// null when there is no link.
        /// </summary>
        protected BrabeTia.Models.Products.ProductClass classdata { get; set; }

        /// <summary>
        /// Keeps every tab but the basic one closed until the group has been saved, and loads or
        /// unloads the TinyMCE editor as the description tab is entered or left. The int argument
        /// is not read.
        /// </summary>
        protected async Task TabChange(int i)
        {
            using BrabeTiaContext context = _dbContextFactory.CreateDbContext();
            if (!tabs.ActivePanel.Equals(BasicPanel))
            {
                // Checked in the database with a fresh context, so a group that exists only in
                // memory counts as unsaved.
                var isSaved = context.ProductGroup.Where(e => e.ProductGroupId == Id).Any();
                if (!isSaved)
                {
                    await _dialogService.ShowMessageBox(
                        "",
                        "請先儲存基本資料再做其他動作"
                        , "OK");
                    // Sends the user back to the basic tab and stops, so no description is loaded
                    // for an unsaved group.
                    tabs.ActivatePanel(BasicPanel, false);
                    return;
                }
            }

            if (tabs.ActivePanel.Equals(DescPanel))
            {
                await GetDesc();
            }
            else
            {
                // Leaving the description tab tears the editor down; GetDesc loads it again when
                // the tab is re-entered.
                await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
            }
        }
        /// <summary>
        /// Typing a name also overwrites the SEO title, keyword and OG title in memory, replacing
        /// anything typed there before; they reach the database only when SaveSeo runs.
        /// </summary>
        protected void OnProductGroupNameChanged(string Value)
        {
            data.ProductGroupName = Value;
            productGroupSeo.ProductMetaTitle = Value;
            productGroupSeo.ProductMetaKeyWord = Value;
            productGroupSeo.ProductMetaOGTitle = Value;
        }
        /// <summary>
        /// Inserts or updates the group with its stock row and class link, then rewrites its tags
        /// and SEO, all through one new context and without a transaction. A product number already
        /// used by a ProductStock row is refused for a new group and when an existing group's
        /// number changes; keeping the same number skips that check.
        /// </summary>
        protected async Task Save()
        {
            using BrabeTiaContext context = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();
                // Any ProductStock row with this ProductNo counts, including the stock row this
                // group created itself, which is why the check below only applies to a new group
                // or a changed number.
                var numberTaken = context.ProductStock.AsNoTracking().Where(e => e.ProductNo == data.ProductGroupNo).Any();
                var stored = context.ProductGroup.AsNoTracking().Where(e => e.ProductGroupId == Id).FirstOrDefault();
                if (stored == null)
                {
                    if (numberTaken)
                    {
                        await _dialogService.ShowMessageBox(
            "失敗",
            "已有此筆產品編號"
            , "OK", null, null, new DialogOptions { NoHeader = true });
                        return;
                    }
                    else
                    {
                        // A new group also gets a stock row in warehouse "0000" under its product
                        // number, carrying the same CostQty.
                        context.ProductGroup.Add(new ProductGroup
                        {
                            ProductGroupId = this.Id,
                            ProductGroupNo = this.data.ProductGroupNo,
                            SugesstPrice = this.data.SugesstPrice,
                            CostQty = this.data.CostQty,
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            IsActive = this.data.IsActive,
                            LastUpdateBy = user.UserInfoId,
                            ProductGroupDesc = this.data.ProductGroupDesc,
                            ProductGroupName = this.data.ProductGroupName,
                            BarCode = this.data.BarCode,
                            LastUpdateTime = DateTime.Now,
                            IsOnSale = this.data.IsOnSale,
                            IsNew = this.data.IsNew,
                            SortBy = this.data.SortBy,
                            LCID = CultureInfo.CurrentCulture.LCID
                        });
                        context.ProductStock.Add(new ProductStock
                        {
                            ProductNo = this.data.ProductGroupNo,
                            WareHourseNo = "0000",
                            CostQty = this.data.CostQty,
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            LastUpdateTime = DateTime.Now,
                            LastUpdateBy = user.UserInfoId
                        });
                        // Guid.Parse throws on a value that is not a GUID; the catch then shows
                        // the failure dialog and nothing staged in this branch is saved.
                        if (!string.IsNullOrEmpty(this.data.ProductClassId))
                            context.ProductGroupToClass.Add(new ProductGroupToClass
                            {
                                ProductClassId = Guid.Parse(this.data.ProductClassId),
                                ProductGroupId = this.Id
                            });
                    }
                }
                else
                {
                    // A changed number gets a fresh stock row; the row under the old number is
                    // left in place.
                    if (stored.ProductGroupNo != data.ProductGroupNo)
                    {
                        if (numberTaken)
                        {
                            await _dialogService.ShowMessageBox(
              "失敗",
              "已有此筆產品編號"
              , "OK", null, null, new DialogOptions { NoHeader = true });
                            return;
                        }
                        else
                        {
                            context.ProductStock.Add(new ProductStock
                            {
                                ProductNo = this.data.ProductGroupNo,
                                WareHourseNo = "0000",
                                CostQty = this.data.CostQty,
                                CreatedBy = user.UserInfoId,
                                CreatedTime = DateTime.Now,
                                LastUpdateTime = DateTime.Now,
                                LastUpdateBy = user.UserInfoId
                            });
                        }
                    };
                    // Batch update, run at once against the database without the change tracker.
                    // CreatedBy, CreatedTime and LCID are not listed, so they keep their stored
                    // values.
                    context.ProductGroup.Where(e => e.ProductGroupId == Id).Update(e => new ProductGroup
                    {
                        ProductGroupId = this.Id,
                        ProductGroupNo = this.data.ProductGroupNo,
                        SugesstPrice = this.data.SugesstPrice,
                        CostQty = this.data.CostQty,
                        LastUpdateBy = user.UserInfoId,
                        ProductGroupDesc = this.data.ProductGroupDesc,
                        ProductGroupName = this.data.ProductGroupName,
                        LastUpdateTime = DateTime.Now,
                        IsActive = this.data.IsActive,
                        BarCode = this.data.BarCode,
                        IsNew = this.data.IsNew,
                        IsOnSale = this.data.IsOnSale,
                        SortBy = this.data.SortBy,

                    });
                    // Filters on the current number; right after a number change the new stock row
                    // is still only staged, so this matches nothing, but that row already carries
                    // CostQty.
                    context.ProductStock.Where(e => e.ProductNo == data.ProductGroupNo).Update(e => new ProductStock
                    {
                        CostQty = this.data.CostQty,
                    });
                    // An empty class choice leaves any existing class link as it is rather than
                    // removing it.
                    if (!string.IsNullOrEmpty(this.data.ProductClassId))
                    {
                        if (context.ProductGroupToClass.Where(e => e.ProductGroupId == Id).FirstOrDefault() == null)
                        {
                            context.ProductGroupToClass.Add(new ProductGroupToClass
                            {
                                ProductClassId = Guid.Parse(this.data.ProductClassId),
                                ProductGroupId = this.Id
                            });
                        }
                        else
                        {
                            var classid = Guid.Parse(this.data.ProductClassId);
                            // Every link row of the group is pointed at the chosen class, so a
                            // group with several links ends up with all of them on that one class.
                            context.ProductGroupToClass.Where(e => e.ProductGroupId == Id).Update(e => new ProductGroupToClass
                            {
                                ProductClassId = classid,

                            });
                        }
                    }
                }


                // Persists the staged Adds: group, stock row and class link. The batch updates
                // above are already in the database by now.
                await context.SaveChangesAsync();
                // Tags are replaced wholesale: all existing tag rows go at once, then one row per
                // entry in data.Tags is added, each with a new id; a null or empty Tags leaves the
                // group with none.
                context.ProductGroupToTag.Where(e => e.ProductGroupId == this.Id).Delete();
                context.SaveChanges();

                if (data.Tags != null && data.Tags.Count() > 0)
                {
                    foreach (var item in data.Tags)
                    {
                        context.ProductGroupToTag.Add(new ProductGroupToTag
                        {
                            ProductGroupId = this.Id,
                            ProductTag = item,
                            ProductGroupToTagId = Guid.NewGuid()
                        });
                    }
                    context.SaveChanges();
                }
                // SaveSeo logs its own errors and returns false instead of throwing, and its
                // result is not read here, so the dialog below reports success either way.
                await SaveSeo();
                await _dialogService.ShowMessageBox(
                   "完成",
                   "已儲存!", "OK", null, null, new DialogOptions { NoHeader = true });
                StateHasChanged();
            }
            catch (Exception e)
            {
                Log.Error(e, "");
                await _dialogService.ShowMessageBox(
                   "失敗",
                   "異動失敗", "OK", null, null, new DialogOptions { NoHeader = true });
                StateHasChanged();
            }
            // Runs after success and after a caught failure; the duplicate-number returns above
            // leave the method before reaching this reload.
            SetData();
        }

        /// <summary>
        /// Selected image category: it filters the image table and is stamped on each image row
        /// added by upload or through the file dialog.
        /// </summary>
        protected int ImageType { get; set; }
        protected MudTable<ProductGroupImage> tableImg;
        /// <summary>
        /// Feeds tableImg: joins this group's image rows of the current ImageType with their
        /// ResourceImagesFiles record, ordered by SortBy, and copies size, paths, title and alt
        /// from the file onto each ProductGroupImage. An image row whose file record is missing
        /// drops out of the inner join.
        /// </summary>
        protected async Task<TableData<ProductGroupImage>> ServerReloadImg(TableState state, CancellationToken cancellationToken)
        {
            var query = _context.ProductGroupImage.Where(e => e.ImageType == ImageType)
            .Join(_context.ResourceImagesFiles,
            a => a.ResourceImagesFilesId,
            b => b.ResourceImagesFilesId,
            (a, b) => new
            {
                a,
                b
            }
                )
            .Where(e => e.a.ProductGroupId == this.Id)
            .OrderBy(e => e.a.SortBy)
            .Select(q => new ProductGroupImage
            {
                SortBy = q.a.SortBy,
                Alt = q.b.Alt,
                Height = q.b.Height,
                LoadPath = q.b.LoadPath,
                ResourceImagesFilesId = q.a.ResourceImagesFilesId,
                Title = q.b.Title,
                Width = q.b.Width,
                Extenstion = q.b.Extenstion,
                PureFileName = q.b.PureFileName,
                PureLoadPath = q.b.PureLoadPath,
                IsMain = q.a.IsMain,
                ProductGroupId = q.a.ProductGroupId,
                ProductGroupKey = q.a.ProductGroupKey,
                ProductGroupImageId = q.a.ProductGroupImageId,
                ProductGroupImageKey = q.a.ProductGroupImageKey,
                ImageType = q.a.ImageType,
            }).AsQueryable();
            await Task.Run(() => { });
            // The query is still unexecuted here; it goes with the table state to
            // ToMudTableDataAsync.
            return await query.ToMudTableDataAsync(state);
        }
        /// <summary>
        /// Switching category reloads the table; the reload task is not awaited.
        /// </summary>
        protected void ImageTypeChanged(int data)
        {
            ImageType = data;
            tableImg.ReloadServerData();
        }

        /// <summary>
        /// Uploads images for this group: each file is checked, written under the web root's
        /// images/products folder with a half-size thumbnail, stored as a ResourceImagesFiles
        /// record and linked as a ProductGroupImage of the current ImageType. A rejected file only
        /// shows a message and the loop moves on, but an exception ends the loop, leaving files
        /// handled before it saved.
        /// </summary>
        protected async Task ProductUploadFiles(InputFileChangeEventArgs e)
        {
            var user = _userService.getCurrentUser();
            using (var context = new BrabeTiaContext(_dbOptions))
            {
            try
            {
                // At most 10 files are taken per selection.
                foreach (var file in e.GetMultipleFiles(e.FileCount).Take(10))
                {
                    if (!IsPlainFileName(file.Name))
                    {
                        await _dialogService.ShowMessageBox("", $"{file.Name}檔案名稱不正確", "OK");
                        continue;
                    }
                    // Names are compared against every ResourceImagesFiles row, not only this
                    // group's; a repeat is skipped with a message.
                    if (context.ResourceImagesFiles.Count(e => e.FileName == file.Name) > 0)
                    {
                        await _dialogService.ShowMessageBox("", $"{file.Name}檔案名稱重複", "OK");
                        continue;
                    }
                    ResourceImagesFiles data = new ResourceImagesFiles
                    {
                        ResourceImagesFilesId = Guid.NewGuid(),
                        LastUpdatedBy = user.UserInfoId,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LastUpdatedTime = DateTime.Now,
                        ProductGroupId = Id
                    };
                    var fileInfo = new FileInfo(file.Name);
                    // OpenReadStream throws once a file exceeds Constants.MaxUploadSize, and that
                    // exception ends the whole loop through the catch below.
                    using (var trustedFileStream = file.OpenReadStream(Constants.MaxUploadSize))
                    {
                        var memoryStream = new MemoryStream();
                        await trustedFileStream.CopyToAsync(memoryStream);
                        data.FileContent = memoryStream.ToArray();
                        data.FileName = file.Name;
                        trustedFileStream.Close();
                    }
                    data.Extenstion = fileInfo.Extension.Replace(".", "");
                    data.ContentType = MimeUtility.GetMimeMapping(data.FileName);
                    // The pure name is everything before the first dot, so "red.shoe.jpg" gives
                    // "red", while Extenstion, from FileInfo, is "jpg".
                    var sfile = data.FileName.Split('.');
                    var PureName = sfile[0];
                    data.PureFileName = PureName;
                    // LoadPath and PureLoadPath are web paths built from RealyPath and
                    // Constants.OtherPath; savepath places the same relative path under the web
                    // root on disk.
                    data.PureLoadPath = data.RealyPath + Constants.OtherPath +
                            "images/products/";
                    if (!Directory.Exists(_webHostEnvironment.WebRootPath + data.RealyPath + Constants.OtherPath +
                        "images/products/"))
                    {
                        Directory.CreateDirectory(_webHostEnvironment.WebRootPath + data.RealyPath + Constants.OtherPath +
                            "images/products/");
                    }
                    var savepath = _webHostEnvironment.WebRootPath + data.RealyPath + Constants.OtherPath +
                        "images/products/" + data.FileName;
                    var saveDir = Path.GetFullPath(_webHostEnvironment.WebRootPath + data.RealyPath + Constants.OtherPath +
                        "images/products/");
                    // The full save path must start with the folder path plus one separator, so a
                    // name that resolves outside images/products is refused. Trimming first keeps
                    // a trailing separator on the folder from being doubled.
                    if (!Path.GetFullPath(savepath).StartsWith(saveDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    {
                        await _dialogService.ShowMessageBox("", $"{file.Name}檔案名稱不正確", "OK");
                        continue;
                    }
                    data.LoadPath = data.RealyPath + Constants.OtherPath +
                            "images/products/" + data.FileName;
                    // The bytes are written before decoding, so a file SkiaSharp cannot read stays
                    // on disk: Decode yields null, reading Width throws, and the catch ends the
                    // loop before any record is added.
                    File.WriteAllBytes(savepath, data.FileContent);
                    using (var bitmap = SKBitmap.Decode(new SKFileStream(savepath)))
                    {
                        data.Width = bitmap.Width;
                        data.Height = bitmap.Height;
                        // Thumbnail at scale 0.5 in the same folder, named the pure name plus
                        // "_1": "shoe.jpg" gets "shoe_1.jpg".
                        _imageService.MakeThumbnail(_webHostEnvironment.WebRootPath + data.RealyPath + Constants.OtherPath +
                         "images/products/", data.FileName, 0.5F, _webHostEnvironment.WebRootPath + data.RealyPath + Constants.OtherPath +
                            "images/products/", PureName + "_1." + data.Extenstion);
                        data.SavePath = savepath;
                        context.ResourceImagesFiles.Add(data);
                        // Saved first so the file record exists before the link row that points at
                        // its ResourceImagesFilesId.
                        context.SaveChanges();

                        // Next SortBy is the group's highest image SortBy plus 10, across all
                        // image types and read through the shared _context: with images at 10 and
                        // 20 the new one gets 30.
                        var SortBy = _context.ProductGroupImage
                        .Where(e => e.ProductGroupId == this.Id)
                        .OrderByDescending(e => e.SortBy)
                        .Select(e => e.SortBy)
                        .FirstOrDefault() + 10;

                        // Read from the saved group; for a group with no row FirstOrDefault gives
                        // the key type's default.
                        var productGroupKey = _context.ProductGroup.Where(e => e.ProductGroupId == this.Id)
                                .Select(e => e.ProductGroupKey).FirstOrDefault();

                        context.ProductGroupImage.Add(
                      new ProductGroupImage
                      {
                          ResourceImagesFilesId = data.ResourceImagesFilesId,
                          ProductGroupId = this.Id,
                          ProductGroupImageId = Guid.NewGuid(),
                          ProductGroupKey = productGroupKey,
                          ImageType = ImageType,
                          SortBy = SortBy,
                      }
                     );
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
            }
            await tableImg.ReloadServerData();
        }
        /// <summary>
        /// Accepts only a bare file name: empty names, "." and "..", any directory part, invalid
        /// file-name characters and either slash are refused. For "../a.jpg" Path.GetFileName
        /// returns "a.jpg", which differs from the input, so it fails.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name == Path.GetFileName(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name.IndexOfAny(new[] { '/', '\\' }) < 0;
        }
        /// <summary>
        /// Writes the edits of the selected table row: IsMain and SortBy on its link row, Title and
        /// Alt on the file record. Both are batch updates that run at once, so the SaveChangesAsync
        /// after them has nothing staged.
        /// </summary>
        protected async Task SaveImg(MouseEventArgs mouseEventArgs)
        {
            using var context = new BrabeTiaContext(_dbOptions);
            var user = _userService.getCurrentUser();
            context.ProductGroupImage.Where(e => e.ProductGroupImageKey == selectedImgData.ProductGroupImageKey)
            .Update(e => new ProductGroupImage
            {
                IsMain = selectedImgData.IsMain,
                SortBy = selectedImgData.SortBy
            });
            // Title and Alt live on the file record, so the change also shows for every group that
            // links the same file.
            context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == selectedImgData.ResourceImagesFilesId)
            .Update(e => new ResourceImagesFiles
            {
                Title = selectedImgData.Title,
                Alt = selectedImgData.Alt
            });
            await context.SaveChangesAsync();
            await tableImg.ReloadServerData();
        }
        /// <summary>
        /// Removes only the link between group and image; the ResourceImagesFiles record and the
        /// files on disk stay. Errors are logged without a message, and the table reloads either
        /// way, unawaited.
        /// </summary>
        protected void DeleteImg(ProductGroupImage data)
        {
            try
            {
                using var context = new BrabeTiaContext(_dbOptions);
                context.ProductGroupImage.Where(e => e.ProductGroupImageKey == data.ProductGroupImageKey)
                .Delete();
                context.SaveChanges();
            }
            catch (Exception e)
            {
                Log.Error(e, "");
            }
            finally
            {
                tableImg.ReloadServerData();
            }
        }
        protected ProductGroupImage selectedImgData;
        /// <summary>
        /// Links an existing file, picked in FileDialog, to this group as an image of the current
        /// ImageType. The dialog's Data is read as Folders and its FolderId is used as the
        /// ResourceImagesFilesId.
        /// </summary>
        protected async Task OpenImageDiag()
        {
            var parameters = new DialogParameters();
            parameters.Add("FileType", "image");
            parameters.Add("FromType", 4);
            var options = new DialogOptions
            {
                CloseButton = true,
            };

            var dialog = await _dialogService.Show<FileDialog>("選擇圖片", parameters, options).Result;
            if (!dialog.Canceled)
            {
                var item = dialog.Data as Folders;
                using var context = new BrabeTiaContext(_dbOptions);

                // Same numbering as in ProductUploadFiles: the group's highest SortBy across all
                // image types plus 10, read through the shared _context.
                var SortBy = await _context.ProductGroupImage
                .Where(e => e.ProductGroupId == this.Id)
                .OrderByDescending(e => e.SortBy)
                .Select(e => e.SortBy)
                .FirstOrDefaultAsync() + 10;

                var productGroupKey = await _context.ProductGroup.Where(e => e.ProductGroupId == this.Id)
                        .Select(e => e.ProductGroupKey).FirstOrDefaultAsync();

                context.ProductGroupImage.Add(
              new ProductGroupImage
              {
                  ResourceImagesFilesId = item.FolderId,
                  ProductGroupId = this.Id,
                  ProductGroupImageId = Guid.NewGuid(),
                  ProductGroupKey = productGroupKey,
                  ImageType = ImageType,
                  SortBy = SortBy,
              }
             );
                await context.SaveChangesAsync();
            }
            await tableImg.ReloadServerData();
        }

        /// <summary>
        /// Saves stock and shipping fields: SafeCostQty, CostQty, ZeroQtyBuy, ShipPay and ShipType
        /// on the group, and CostQty on the group's stock row, creating that row if none exists.
        /// </summary>
        protected async Task SaveOthers()
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();
                // A quantity above the safety level switches the group on: SafeCostQty 5 with
                // CostQty 8 activates it, 5 with 5 does not. Nothing here switches it off again.
                if (data.SafeCostQty < data.CostQty)
                {
                    context.ProductGroup.Where(e => e.ProductGroupId == Id)
                    .Update(e => new ProductGroup
                    {
                        IsActive = true
                    });
                    data.IsActive = true;
                }
                context.ProductGroup.Where(e => e.ProductGroupId == Id)
                    .Update(e => new ProductGroup
                    {
                        SafeCostQty = data.SafeCostQty,
                        CostQty = data.CostQty,
                        ZeroQtyBuy = data.ZeroQtyBuy,
                        ShipPay = data.ShipPay,
                        ShipType = data.ShipType
                    });
                // A tracked query, unlike the batch updates above, so a change on an existing row
                // is written by the SaveChangesAsync below; only the first matching row is read.
                var stock = context.ProductStock.Where(e => e.ProductNo == data.ProductGroupNo)
                    .FirstOrDefault();
                if (stock == null)
                {
                    // A row created here sets no warehouse number, unlike the "0000" rows Save
                    // creates.
                    stock = new ProductStock();
                    stock.ProductNo = data.ProductGroupNo;
                    stock.CostQty = data.CostQty;
                    stock.CreatedTime = DateTime.Now;
                    stock.CreatedBy = user.UserInfoId;
                    context.ProductStock.Add(stock);
                }
                else
                {
                    stock.CostQty = data.CostQty;
                }
                await context.SaveChangesAsync();
                await _dialogService.ShowMessageBox(
                   "完成",
                   "已儲存!"
                   , "OK", null, null, new DialogOptions { NoHeader = true });
                StateHasChanged();
            }
            catch (Exception e)
            {
                Log.Error(e, "");
                await _dialogService.ShowMessageBox(
                  "失敗",
                  "異動失敗"
                  , "OK", null, null, new DialogOptions { NoHeader = true });
                StateHasChanged();
            }
        }
        /// <summary>
        /// An unsaved bundle has no related products yet: the key is read from the bundle row.
        /// </summary>
        protected async Task<TableData<ProductsRelated>> ServerReloadRelated(TableState state, CancellationToken cancellationToken)
        {
            var data = _context.ProductGroup.Where(e => e.ProductGroupId == this.Id)
                    .FirstOrDefault();
            // An empty TableData has no items, so the table stays blank until Save has written the
            // group.
            if (data == null)
            {
                return new TableData<ProductsRelated>();
            }
            return await _productService.GetProductsRelatedList
                (data.ProductGroupKey, true).ToMudTableDataAsync(state);
        }
        protected int selectProductClassKey;
        /// <summary>
        /// Adds the related products the service picks from the group's classes, read from its
        /// saved ProductGroupToClass rows. This method adds whatever GetProductsRelatedByClass
        /// returns. For an unsaved group nothing is added, but the table still reloads, unawaited.
        /// </summary>
        protected void ImportByClass()
        {
            using var context = new BrabeTiaContext(_dbOptions);


            var proData = context.ProductGroup.Where(e => e.ProductGroupId == this.Id).FirstOrDefault();

            if (proData != null)
            {
                var ids = context.ProductGroupToClass.Where(e => e.ProductGroupId == proData.ProductGroupId)
                    .Select(e => e.ProductClassId).ToList();
                var insertdata = _productService.GetProductsRelatedByClass(proData.ProductGroupId,
                    proData.ProductGroupKey, ids, true);

                context.ProductsRelated.AddRange(insertdata);
                context.SaveChanges();
            }

            tableRelated.ReloadServerData();
        }
        /// <summary>
        /// Like ImportByClass but keyed by tags. The tags come from the database, so tags edited on
        /// screen but not yet stored by Save are not used.
        /// </summary>
        protected void ImportByTag()
        {
            using var context = new BrabeTiaContext(_dbOptions);


            var proData = context.ProductGroup.Where(e => e.ProductGroupId == this.Id).FirstOrDefault();

            if (proData != null)
            {
                var ids = context.ProductGroupToTag.Where(e => e.ProductGroupId == this.Id)
                    .Select(e => e.ProductTag).ToList();
                var insertdata = _productService.GetProductsRelatedByTags(proData.ProductGroupId,
                    proData.ProductGroupKey, ids, true);

                context.ProductsRelated.AddRange(insertdata);
                context.SaveChanges();
            }

            tableRelated.ReloadServerData();
        }
        protected MudTable<ProductsRelated> tableRelated;
        /// <summary>
        /// Batch delete by ProductsRelatedKey runs at once; SaveChanges has nothing staged. The
        /// table reload is not awaited.
        /// </summary>
        protected void DeleteRelated(ProductsRelated data)
        {
            using var context = new BrabeTiaContext(_dbOptions);

            context.ProductsRelated.Where(e => e.ProductsRelatedKey == data.ProductsRelatedKey)
                .Delete();
            context.SaveChanges();
            tableRelated.ReloadServerData();

        }

        /// <summary>
        /// Description variant being edited; GetDesc and SaveDesc find the ProductGroupDesc row by
        /// group Id and this value, so each type holds its own text.
        /// </summary>
        protected int DescType { get; set; }
        protected async Task DescValueChange(int data)
        {
            DescType = data;
            await GetDesc();
        }
        protected string NowDesc { get; set; } = "";
        /// <summary>
        /// Reads the description for the current DescType and pushes it into the TinyMCE editor
        /// bound to the element named NowDesc; a missing row or null content becomes an empty
        /// string.
        /// </summary>
        protected async Task GetDesc()
        {

            NowDesc = _context.ProductGroupDesc.Where(e => e.ProductGroupId == this.Id && e.DescType == this.DescType)
                .Select(e => e.DescContent).FirstOrDefault();
            if (string.IsNullOrEmpty(NowDesc))
            {
                NowDesc = "";
            }
            // The short delay and StateHasChanged give the component a render pass before the
            // three script calls below unload, load and fill the editor.
            await Task.Delay(1);
            StateHasChanged();


            await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
            await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
            await _jSRuntime.InvokeVoidAsync("TinyMceSetContent",
                 "NowDesc",
                 NowDesc);
        }
        /// <summary>
        /// Reads the editor's HTML through TinyMceGetValue and stores it for the current DescType.
        /// A missing row is first inserted empty and saved, so the one batch update below fills
        /// content and audit fields in both cases.
        /// </summary>
        protected async Task SaveDesc()
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();
                var desc = context.ProductGroupDesc.AsNoTracking().Where(e =>e.ProductGroupId==Id && e.DescType==DescType)
                    .FirstOrDefault();
                var result = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "NowDesc");
                if(desc==null)
                {
                    // The local classdata holds the group row, needed for its ProductGroupKey;
                    // First throws when the group is not saved, and the catch shows the failure
                    // dialog.
                    var classdata = context.ProductGroup.Where(e => e.ProductGroupId == Id).First();
                    context.ProductGroupDesc.Add(new ProductGroupDesc {
                        ProductGroupDescId =Guid.NewGuid(),
                        ProductGroupKey=classdata.ProductGroupKey,
                        DescType=DescType,
                        ProductGroupId=Id,
                        CreatedBy= user.UserInfoId,
                        CreatedTime=DateTime.Now,
                    });
                    context.SaveChanges();
                }

                context.ProductGroupDesc.Where(e => e.ProductGroupId == Id && e.DescType == DescType)
                    .Update(e => new ProductGroupDesc
                    {
                        DescContent = result,
                        LastUpdateBy=user.UserInfoId,
                        LastUpdateTime=DateTime.Now
                    });
                await context.SaveChangesAsync();
                await _dialogService.ShowMessageBox(
                       "完成",
                       "已儲存!", "OK", null, null, new DialogOptions { NoHeader = true });
                StateHasChanged();
            }
            catch (Exception e)
            {
                Log.Error(e, "");
                await _dialogService.ShowMessageBox(
                       "失敗",
                       "異動失敗", "OK", null, null, new DialogOptions { NoHeader = true });
                StateHasChanged();
            }
        }
        /// <summary>
        /// SEO fields bound to the form; OnProductGroupNameChanged also writes three of them. Its
        /// ProductGroupSeoId is reused by SaveSeo when the row is first inserted.
        /// </summary>
        protected ProductGroupSeo productGroupSeo { get; set; } = new ProductGroupSeo();

        /// <summary>
        /// Loads the group's SEO row through the shared _context; with none, it makes an unsaved
        /// one with a fresh id, which SaveSeo inserts later.
        /// </summary>
        protected void GetProductGroupSeo()
        {
            productGroupSeo = _context.ProductGroupSeo.Where(e => e.ProductGroupId == Id)
                .FirstOrDefault();
            if (productGroupSeo == null)
            {
                productGroupSeo = new ProductGroupSeo
                {
                    ProductGroupId = Id,
                    ProductGroupSeoId = Guid.NewGuid()
                };
            }
        }
        /// <summary>
        /// Saves SEO on its own, reports the result, and on success reloads the row so the form
        /// shows what was stored.
        /// </summary>
        protected async Task OnSaveSeo()
        {
            if (await SaveSeo())
            {
                await _dialogService.ShowMessageBox(
                   "完成",
                   "已儲存!", "OK", null, null, new DialogOptions { NoHeader = true });
                GetProductGroupSeo();
                StateHasChanged();
            }
            else
            {
                await _dialogService.ShowMessageBox(
                   "失敗",
                   "異動失敗", "OK", null, null, new DialogOptions { NoHeader = true });
            }
        }
        /// <summary>
        /// Inserts the SEO row when missing, then updates it; any error is logged and returned as
        /// false instead of thrown. Called before the group exists, First throws and the result is
        /// false.
        /// </summary>
        public async Task<bool> SaveSeo()
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();
                // Untracked read: only whether a row exists matters here, since the values come
                // from productGroupSeo.
                var seo = context.ProductGroupSeo.AsNoTracking().Where(e => e.ProductGroupId == Id).FirstOrDefault();
                if (seo == null)
                {
                    var data = context.ProductGroup.Where(e => e.ProductGroupId == Id).First();
                    context.ProductGroupSeo.Add(new ProductGroupSeo
                    {
                        ProductGroupSeoId = productGroupSeo.ProductGroupSeoId,
                        ProductGroupKey = data.ProductGroupKey,
                        ProductGroupId = Id,
                    });
                    await context.SaveChangesAsync();
                }
                // The batch update covers a just-inserted row and an existing one alike, writing
                // all eight meta fields from productGroupSeo.
                context.ProductGroupSeo.Where(e => e.ProductGroupId == Id)
                    .Update(e => new ProductGroupSeo
                    {
                        ProductMetaDesc = productGroupSeo.ProductMetaDesc,
                        ProductMetaKeyWord = productGroupSeo.ProductMetaKeyWord,
                        ProductMetaOGDesc = productGroupSeo.ProductMetaOGDesc,
                        ProductMetaOGimage = productGroupSeo.ProductMetaOGimage,
                        ProductMetaOGTitle = productGroupSeo.ProductMetaOGTitle,
                        ProductMetaOGType = productGroupSeo.ProductMetaOGType,
                        ProductMetaOGUrl = productGroupSeo.ProductMetaOGUrl,
                        ProductMetaTitle = productGroupSeo.ProductMetaTitle
                    });
                await context.SaveChangesAsync();
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "");
                return false;
            }
        }

        /// <summary>
        /// Items that make up the group, shown in tableGroupItem; ReFreshGroupItem reloads the
        /// whole list after each change.
        /// </summary>
        protected List<ProductGroupItem> productGroupItems { get; set; } = new List<ProductGroupItem>();
        protected void ReFreshGroupItem()
        {
            productGroupItems = _context.ProductGroupItem.Where(e => e.ProductGroupId == this.Id)
                .ToList();
        }
        /// <summary>
        /// Builds an item from the selected product, and from the selected detail when one is
        /// chosen, then saves it through SaveGroupItem. Qty starts at 1; CostPrice and ProductSerNo
        /// come from the product, then from the detail when selectProductDetailKey is above 0.
        /// </summary>
        protected async Task Create()
        {
            if (selectProductKey == 0)
            {
                await _dialogService.ShowMessageBox("", "請先選擇產品後再新增", "OK");
                return;
            }
            ProductGroupItem productGroupItem = new ProductGroupItem();
            var data = _context.ProductGroup.Where(e => e.ProductGroupId == this.Id)
                .FirstOrDefault();
            // When the group has not been saved, nothing happens and no message is shown.
            if (data != null)
            {
                productGroupItem.ProductGroupItemId = Guid.NewGuid();
                productGroupItem.ProductGroupId = data.ProductGroupId;
                productGroupItem.ProductGroupKey = data.ProductGroupKey;
                // First throws when selectProductKey matches no product; this method has no catch.
                var pdata = _context.Product.Where(e => e.ProductKey == selectProductKey)
                    .First();
                productGroupItem.ProductId = pdata.ProductId;
                productGroupItem.ProductKey = pdata.ProductKey;
                productGroupItem.ProductName = pdata.ProductName;
                productGroupItem.ProductSerNo = pdata.ProductNo;
                productGroupItem.CostPrice = pdata.SugesstPrice;
                productGroupItem.Qty = 1;
                if (selectProductDetailKey > 0)
                {
                    var ddata = _context.ProductDetail.Where(e => e.ProductDetailKey == selectProductDetailKey)
                        .First();
                    productGroupItem.ProductDetailKey = ddata.ProductDetailKey;
                    productGroupItem.ProductDetailId = ddata.ProductDetailId;
                    productGroupItem.CSSColor = ddata.CSSColor;
                    productGroupItem.ColorDesc = ddata.ColorDesc;
                    productGroupItem.Size = ddata.Size;
                    productGroupItem.ProductSerNo = ddata.ProductSerNo;
                    productGroupItem.CostPrice = ddata.SugesstPrice;


                }

                // Shown at the top at once; SaveGroupItem then reloads the list from the database,
                // which replaces this order.
                productGroupItems.Insert(0, productGroupItem);
                selectedGroupItem = productGroupItem;
                await SaveGroupItem(null);
            }
        }

        /// <summary>
        /// Saves selectedGroupItem in a transaction. A nonzero ProductGroupItemKey marks a stored
        /// row, so only Qty and the update audit fields change; a zero key, as on items built by
        /// Create, means a new row with creation and update audit fields set. The list reloads
        /// whether it worked or not, and the mouse argument is not read.
        /// </summary>
        protected async Task SaveGroupItem(MouseEventArgs mouseEventArgs)
        {
            using var context = new BrabeTiaContext(_dbOptions);
            using var trans = context.Database.BeginTransaction();
            try
            {
                var user = _userService.getCurrentUser();
                if (selectedGroupItem.ProductGroupItemKey != 0)
                {
                    context.ProductGroupItem.Where(e => e.ProductGroupItemId == selectedGroupItem.ProductGroupItemId)
                        .Update(e => new ProductGroupItem
                        {
                            Qty = selectedGroupItem.Qty,
                            LastUpdateBy = user.UserInfoId,
                            LastUpdateTime = DateTime.Now
                        });
                }
                else
                {
                    selectedGroupItem.CreatedTime = DateTime.Now;
                    selectedGroupItem.CreatedBy = user.UserInfoId;
                    selectedGroupItem.LastUpdateTime = DateTime.Now;
                    selectedGroupItem.LastUpdateBy = user.UserInfoId;
                    context.ProductGroupItem.Add(selectedGroupItem);
                }

                await context.SaveChangesAsync();
                trans.Commit();
            }
            catch (Exception e)
            {
                Log.Error(e, "");
                trans.Rollback();
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
            ReFreshGroupItem();

        }
        protected List<Product> productList { get; set; } = new List<Product>();
        protected List<ProductDetail> productsDetail { get; set; } = new List<ProductDetail>();
        /// <summary>
        /// Choosing a class clears the product choice and loads that class's products for the next
        /// selector.
        /// </summary>
        protected void ProductClassValueChange(int data)
        {
            selectProductClassKey = data;
            selectProductKey = 0;
            productList = _optionsService.GetProducts(selectProductClassKey);
        }
        protected int selectProductKey;
        protected int selectProductDetailKey;
        /// <summary>
        /// Choosing a product clears the detail choice and loads that product's details.
        /// </summary>
        protected void ProductValueChange(int data)
        {
            selectProductKey = data;
            selectProductDetailKey = 0;
            productsDetail = _optionsService.GetProductDetails(selectProductKey);
        }
        protected MudTable<ProductGroupItem> tableGroupItem;
        protected ProductGroupItem selectedGroupItem;
        /// <summary>
        /// Asks for confirmation; only the yes button returns true, so no or closing the box keeps
        /// the item. The row is deleted by key inside a transaction and the list reloaded.
        /// </summary>
        protected async Task DeleteGroupItem(ProductGroupItem data)
        {
            var result = await _dialogService.ShowMessageBox("確認", "是否刪除", "是", "", "否", new DialogOptions { NoHeader = true });
            if (result == true)
            {
                using var context = new BrabeTiaContext(_dbOptions);
                using var trans = context.Database.BeginTransaction();
                try
                {
                    context.ProductGroupItem.Where(e => e.ProductGroupItemKey == data.ProductGroupItemKey)
                              .Delete();
                    await context.SaveChangesAsync();
                    trans.Commit();
                }
                catch (Exception e)
                {
                    Log.Error(e, "");
                    trans.Rollback();
                    await _dialogService.ShowMessageBox("", "失敗", "OK");
                }
                ReFreshGroupItem();
            }
        }


    }
}
