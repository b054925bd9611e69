/*
 * Backs an admin page that edits the variants (ProductDetail rows) of the one product picked by
 * the Id parameter. OnInitialized loads the product and calls ReFreshDetail, which rebuilds the
 * variant list with each variant's spec values, stock quantity and image path. Create only puts an
 * unsaved row at the top of that list. SaveOne writes selectedData with its stock row and spec
 * values, and CopyDetail, UpdatePrice and Delete change stored rows directly. After a change these
 * methods reload the list through ReFreshDetail, which drops any edits not yet saved.
 */
using BrabeTia.Models.Core;
using BrabeTia.Models.Products;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Serilog;
using System.Linq.Expressions;
using Z.EntityFramework.Plus;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using BrabeTia.Context;
using Blazored.Toast.Services;

namespace BrabeTia.Admin.Apps.Prodocts
{
    /// <summary>
    /// Page code-behind whose database work goes through three sources: the shared _context,
    /// contexts from _dbContextFactory, and new BrabeTiaContext instances built from _dbOptions.
    /// </summary>
    public class ProductSpecBase : BaseComponent
    {
        /// <summary>
        /// Key of the product whose variants are edited; every query and every new row in this
        /// class is tied to it.
        /// </summary>
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;

        /// <summary>
        /// Written only by OnSearch.
        /// </summary>
        protected string innersearchString = "";

        /// <summary>
        /// Loaded once in OnInitialized; Create and SaveOne copy its ProductKey and prices into
        /// variants.
        /// </summary>
        protected Product product { get; set; }

        [Parameter]
        public List<ProductImage> productImages { get; set; } = new List<ProductImage>();

        /// <summary>
        /// The rows shown in the table, rebuilt by ReFreshDetail; rows added by Create stay here
        /// only until saved.
        /// </summary>
        protected List<ProductDetail> productDetails { get; set; } = new List<ProductDetail>();
        /// <summary>
        /// Specs of the product's category, ordered by SpecKey; every variant's subData is padded
        /// to match this list.
        /// </summary>
        protected List<BrabeTia.Models.Products.Spec> specdata { get; set; } = new List<BrabeTia.Models.Products.Spec>();

        /// <summary>
        /// Null when the product has no category link, which makes Create do nothing.
        /// </summary>
        protected BrabeTia.Models.Products.ProductClass classdata { get; set; }
        protected MudTable<ProductDetail> table;
        /// <summary>
        /// The row SaveOne writes; it must be set before SaveOne is called.
        /// </summary>
        protected ProductDetail selectedData;

        protected override void OnInitialized()
        {
            // Uses the shared _context, unlike ReFreshDetail, which opens its own context from the
            // factory.
            product = _context.Product.Where(e => e.ProductId == Id).FirstOrDefault();

            ReFreshDetail();
        }

        /// <summary>
        /// Loads the product's category and its specs, and the variants with their spec values
        /// (an empty one for each spec a variant has none for), stock and chosen image.
        /// </summary>
        protected void ReFreshDetail()
        {
            using var context = _dbContextFactory.CreateDbContext();
            // Takes the first category link only; with no link, classId is the default value, so
            // no category or specs are found.
            var classId = context.ProductToClass.Where(e => e.ProductId == Id).Select(e => e.ProductClassId).FirstOrDefault();
            classdata = context.ProductClass.AsNoTracking().Where(e => e.ProductClassId == classId).FirstOrDefault();
            specdata = context.Spec.AsNoTracking().Where(e => e.ProductClassId == classId).OrderBy(e => e.SpecKey).ToList();
            // Loaded without tracking, so changes to these objects are never saved through this
            // context.
            productDetails = context.ProductDetail.AsNoTracking().Where(e => e.ProductId == Id).OrderBy(e => e.SortBy).ToList();
            foreach (var item in productDetails)
            {
                item.subData = context.ProducePriceSpecExt.AsNoTracking().Where(e => e.ProductDetailId == item.ProductDetailId).ToList();
                // Adds an empty placeholder for each spec the variant has no stored value for.
                // Example: the category has specs S1, S2 and S3 and the variant stores only S1, so
                // S2 and S3 are added with value "" and a zero key, which makes SaveOne insert
                // rather than update them.
                item.subData.AddRange(specdata.Where(s => !item.subData.Any(e => e.SpecId == s.SpecId)).Select(s => new ProducePriceSpecExt
                { SpecId = s.SpecId, ProductId = Id, ProductClassId = classId, ProductDetailId = item.ProductDetailId, ProducePriceSpecExtValue = "" }));
                // Takes the first stock row for the serial number from any warehouse, or 0 when
                // there is none.
                item.StockQty = context.ProductStock.Where(e => e.ProductNo == item.ProductSerNo).Select(e => e.CostQty).FirstOrDefault();
                // Joins the chosen image to its resource file to get the load path; null when no
                // image matches.
                item.PureFileName = (from a in context.ProductImage
                                     join b in context.ResourceImagesFiles on a.ResourceImagesFilesId equals b.ResourceImagesFilesId
                                     where a.ProductImageKey == item.ProductImageKey
                                     select b.LoadPath).FirstOrDefault();
            }
        }


        /// <summary>
        /// 新增
        /// </summary>
        protected void Create()
        {
            // Without a category there are no specs to pad with, so nothing is added.
            if (classdata != null)
            {
                var newdata = new ProductDetail();
                newdata.ProductDetailId = Guid.NewGuid();
                newdata.subData = new List<ProducePriceSpecExt>();
                newdata.ProductId = Id;
                newdata.ProductKey = product.ProductKey;
                newdata.CSSColor = "#000000";
                newdata.IsActive = true;
                newdata.StandardPrice = product.StandardPrice;
                newdata.SugesstPrice = product.SugesstPrice;

                // Places the new row after the highest stored SortBy, for example 10, 20 and 30
                // give 40, and no stored rows give 0 + 10 = 10. Only database rows count, so two
                // Creates before a save both get the same value.
                int SortBy = _context.ProductDetail.Where(e => e.ProductId == this.Id).OrderByDescending(e => e.SortBy).Select(e => e.SortBy).FirstOrDefault() + 10;

                newdata.SortBy = SortBy;
                foreach (var subitem in specdata)
                {
                    newdata.subData.Add(new ProducePriceSpecExt()
                    { SpecId = subitem.SpecId, ProductId = this.Id, ProductClassId = classdata.ProductClassId, ProductDetailId = newdata.ProductDetailId, ProducePriceSpecExtValue = "" });
                }

                // Added only to the in-memory list; nothing is stored until SaveOne runs with this
                // row selected.
                productDetails.Insert(0, newdata);
            }
        }

        protected async Task SaveOne(MouseEventArgs mouseEventArgs)
        {
            // Checked before the transaction so SaveOne knows whether a stock row for the serial
            // number needs to be inserted.
            bool isStockExist = false;
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                isStockExist = context.ProductStock.Any(e => e.ProductNo == selectedData.ProductSerNo);

                // A variant serial number equal to any product number is rejected before anything
                // is written.
                if (context.Product.Any(e => e.ProductNo == selectedData.ProductSerNo))
                {
                    await _dialogService.ShowMessageBox("失敗", "規格編號不可跟產品編號重複", "OK", options: new DialogOptions());
                    ReFreshDetail();
                    return;
                }
            }

            // A second context carries the transaction; the first one only served the checks
            // above.
            using var context2 = new BrabeTiaContext(_dbOptions);

            using var trans = context2.Database.BeginTransaction();

            try // 因為EF Plus在update前會自動commit，所以要防呆，存檔失敗就會rollback
            {
                // Stays a new Guid on the insert path, so a row from Create is stored under this
                // id rather than the ProductDetailId that Create gave it.
                Guid id = Guid.NewGuid();
                UserInfo user = _userService.getCurrentUser();

                // A row from Create has never been given a stored key, so it normally finds no
                // match and takes the insert branch.
                var oldData = context2.ProductDetail.Where(e => e.ProductDetailKey == selectedData.ProductDetailKey).FirstOrDefault();
                if (oldData != null)
                {
                    // Reuses the existing id so new spec values below link to this variant.
                    id = selectedData.ProductDetailId;
                    // The EF Plus batch Update runs as SQL at once instead of waiting for
                    // SaveChanges, so the open transaction is what lets it roll back with the
                    // rest.
                    context2.ProductDetail.Where(e => e.ProductDetailKey == selectedData.ProductDetailKey).Update(e => new ProductDetail()
                    {
                        StandardPrice = selectedData.StandardPrice,
                        SugesstPrice = selectedData.SugesstPrice,
                        ProductSerNo = selectedData.ProductSerNo,
                        IsActive = selectedData.IsActive,
                        LastUpdateBy = user.UserInfoId,
                        LastUpdateTime = DateTime.Now,
                        ProductExtName = selectedData.ProductExtName,
                        CSSColor = selectedData.CSSColor,
                        Size = selectedData.Size,
                        ColorDesc = selectedData.ColorDesc,
                        ProductKey = product.ProductKey,
                        IsDefault = selectedData.IsDefault,
                        SortBy = selectedData.SortBy,
                        SafeCostQty = selectedData.SafeCostQty,
                        ProductImageKey = selectedData.ProductImageKey,
                    });

                    // A stock row is queued only when the serial number changed and the new number
                    // has none. The Add waits for SaveChangesAsync, so the batch update below only
                    // touches rows that already existed.
                    if (oldData.ProductSerNo != selectedData.ProductSerNo && !isStockExist) // CASE: 產品編號不同，且新建立的產品編號不在產品編號裡
                    {
                        context2.ProductStock.Add(new ProductStock()
                        {
                            CostQty = selectedData.StockQty,
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            LastUpdateBy = user.UserInfoId,
                            LastUpdateTime = DateTime.Now,
                            ProductNo = selectedData.ProductSerNo,
                            WareHourseNo = "0000"
                        });
                    }

                    // Example: the serial number goes from A to B and B has no stock. The update
                    // matches nothing, and the row queued above is inserted with StockQty at the
                    // final save.
                    context2.ProductStock.Where(e => e.ProductNo == selectedData.ProductSerNo && e.WareHourseNo == "0000").Update(e => new ProductStock()
                    {
                        CostQty = selectedData.StockQty,
                        LastUpdateTime = DateTime.Now,
                        LastUpdateBy = user.UserInfoId
                    });
                }
                else
                {
                    ProductDetail subdata = new ProductDetail();
                    subdata.ProductDetailId = id;
                    subdata.IsActive = selectedData.IsActive;
                    subdata.CreatedTime = DateTime.Now;
                    subdata.CreatedBy = user.UserInfoId;
                    subdata.StandardPrice = selectedData.StandardPrice;
                    subdata.SugesstPrice = selectedData.SugesstPrice;
                    subdata.ProductSerNo = selectedData.ProductSerNo;
                    subdata.ProductId = this.Id;
                    subdata.LastUpdateTime = DateTime.Now;
                    subdata.ProductExtName = selectedData.ProductExtName;
                    subdata.LastUpdateBy = user.UserInfoId;
                    subdata.CSSColor = selectedData.CSSColor;
                    subdata.Size = selectedData.Size;
                    subdata.ColorDesc = selectedData.ColorDesc;
                    subdata.ProductKey = product.ProductKey;
                    subdata.IsDefault = selectedData.IsDefault;
                    subdata.SortBy = selectedData.SortBy;
                    subdata.SafeCostQty = selectedData.SafeCostQty;
                    subdata.ProductImageKey = selectedData.ProductImageKey;

                    if (!isStockExist)
                    {

                        context2.ProductStock.Add(new ProductStock()
                        {
                            CostQty = selectedData.StockQty,
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            LastUpdateBy = user.UserInfoId,
                            LastUpdateTime = DateTime.Now,
                            ProductNo = selectedData.ProductSerNo,
                            WareHourseNo = "0000"
                        });
                    }

                    // Saved at once so the variant row is written before its spec values are
                    // queued.
                    context2.ProductDetail.Add(subdata);

                    context2.SaveChanges();
                }
                if (selectedData.subData != null)
                {
                    foreach (var item in selectedData.subData)
                    {
                        // A zero key marks a placeholder from ReFreshDetail or Create that was
                        // never stored.
                        if (item.ProducePriceSpecExtKey != 0)
                        {
                            context2.ProducePriceSpecExt.Where(e => e.ProducePriceSpecExtKey == item.ProducePriceSpecExtKey).Update(e => new ProducePriceSpecExt()
                            {
                                ProducePriceSpecExtValue = item.ProducePriceSpecExtValue
                            });
                        }
                        else
                        {
                            // Uses id, which on the insert path is the new Guid rather than the
                            // ProductDetailId carried by the placeholder.
                            context2.ProducePriceSpecExt.Add(new ProducePriceSpecExt()
                            {
                                SpecId = item.SpecId,
                                ProducePriceSpecExtValue = item.ProducePriceSpecExtValue,
                                ProductClassId = classdata.ProductClassId,
                                ProductDetailId = id,
                                ProductId = this.Id
                            });
                        }
                    }
                }

                // Saves the queued stock and spec-value inserts, then commits them together with
                // the batch updates.
                await context2.SaveChangesAsync();
                trans.Commit();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                trans.Rollback();
                await _dialogService.ShowMessageBox("", "失敗");
            }

            // Runs on success and on failure, so the table always shows stored data afterwards.
            ReFreshDetail();
        }


        /// <summary>
        /// Stores a copy of a variant and its spec values with a new id, a cleared serial number
        /// and a prefixed name; SortBy, prices and image stay the same as the source.
        /// </summary>
        protected async Task CopyDetail(ProductDetail data)
        {
            try
            {
                UserInfo user = _userService.getCurrentUser();

                using var context = new BrabeTiaContext(_dbOptions);

                Guid id = Guid.NewGuid();
                // Loaded without tracking so Add treats it as a new row. If no stored row matches,
                // newdata is null and the writes below throw into the catch.
                var newdata = context.ProductDetail.AsNoTracking().Where(e => e.ProductDetailKey == data.ProductDetailKey).FirstOrDefault();

                List<ProducePriceSpecExt> subData = context.ProducePriceSpecExt.AsNoTracking().Where(e => e.ProductDetailId == data.ProductDetailId).ToList();

                // Cleared to 0 so the copy does not reuse the source row's key.
                newdata.ProductDetailKey = 0;
                newdata.ProductDetailId = id;
                newdata.LastUpdateBy = user.UserInfoId;
                newdata.CreatedBy = user.UserInfoId;
                newdata.CreatedTime = DateTime.Now;
                newdata.LastUpdateTime = DateTime.Now;
                newdata.ProductSerNo = "";
                newdata.ProductExtName = "複製" + newdata.ProductExtName;
                foreach (var item in subData)
                {
                    item.ProductDetailId = id;
                    // Each copied spec value is relinked to the new variant and its key cleared,
                    // so AddRange inserts new rows.
                    item.ProducePriceSpecExtKey = 0;
                }

                context.ProductDetail.Add(newdata);
                context.ProducePriceSpecExt.AddRange(subData);
                // One SaveChanges writes the variant and its spec values together, without an
                // explicit transaction.
                context.SaveChanges();

                ReFreshDetail();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK", options: new DialogOptions());
                StateHasChanged();
            }
        }


        /// <summary>
        /// Copies the product's current prices onto all of its variants after the user confirms.
        /// </summary>
        protected async Task UpdatePrice()
        {
            var result = await _dialogService.ShowMessageBox(
             "確認",
             "規格價格是否同步產品價格？",
             yesText: "是",
             noText: "",
             cancelText: "否",
             options: new DialogOptions() { NoHeader = true });

            // Only an explicit yes proceeds; cancel, or closing the box without a choice, does
            // nothing.
            if (result == true)
            {
                using var context = new BrabeTiaContext(_dbOptions);

                using var trans = context.Database.BeginTransaction();

                try // 因為EF Plus在update前會自動commit，所以要防呆，存檔失敗就會rollback
                {
                    // Read fresh from the database, since the product field may hold prices from
                    // page load.
                    var product = context.Product.Where(e => e.ProductId == Id).FirstOrDefault();

                    if (product == null)
                    {
                        // Rolled back before returning because the using block would otherwise
                        // dispose an open transaction.
                        trans.Rollback();
                        await _dialogService.ShowMessageBox("錯誤", "產品尚未建立，請先儲存後再執行此功能", "OK");
                        return;
                    }

                    UserInfo user = _userService.getCurrentUser();
                    // Matches variants by ProductKey, not ProductId, and writes only prices and
                    // audit fields.
                    context.ProductDetail.Where(e => e.ProductKey == product.ProductKey).Update(e => new ProductDetail()
                    {
                        SugesstPrice = product.SugesstPrice,
                        StandardPrice = product.StandardPrice,
                        LastUpdateTime = DateTime.Now,
                        LastUpdateBy = user.UserInfoId
                    });

                    await context.SaveChangesAsync();
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "");
                    trans.Rollback();
                    await _dialogService.ShowMessageBox("", "失敗");
                }

                ReFreshDetail();
                StateHasChanged();
            }
        }

        protected void OnSearch(string text)
        {
            innersearchString = text;
        }


        /// <summary>
        /// Removes a variant and its spec values after the user confirms; its stock rows are left
        /// in place.
        /// </summary>
        protected async Task Delete(ProductDetail data)
        {
            var result = await _dialogService.ShowMessageBox(
              "確認",
              "是否刪除",
              yesText: "是",
              noText: "",
              cancelText: "否",
              options: new DialogOptions() { NoHeader = true });

            if (result == true)
            {
                using var context = new BrabeTiaContext(_dbOptions);

                using var trans = context.Database.BeginTransaction();
                try // 因為EF Plus在update前會自動commit，所以要防呆，存檔失敗就會rollback
                {
                    // Both batch deletes run as SQL at once, so the transaction makes them succeed
                    // or fail together.
                    context.ProductDetail.Where(e => e.ProductDetailKey == data.ProductDetailKey).Delete();

                    // Spec values are matched by the variant's ProductDetailId, while the variant
                    // itself is matched by ProductDetailKey.
                    context.ProducePriceSpecExt.Where(e => e.ProductDetailId == data.ProductDetailId).Delete();

                    await context.SaveChangesAsync();
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "");
                    trans.Rollback();
                    await _dialogService.ShowMessageBox("", "失敗");
                }
                // Reloads from the database so the deleted row leaves the table.
                ReFreshDetail();
            }
        }
    }
}
