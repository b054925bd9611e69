/*
 * Admin page that lists, searches, adds, saves and deletes product tags for the current culture's
 * LCID. The data list is the shared state: getInitData reloads it from the database, OnSearch
 * filters it in memory, and Create adds unsaved rows with key 0. SaveOne and Save insert key-0
 * rows and update only the name of stored rows. Every save or delete of a stored row reloads the
 * list, so unsaved rows are dropped.
 */
using BrabeTia.Context;
using BrabeTia.Models.Products;
using BrabeTia.Shares.Shared;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;

using MudBlazor;
using Serilog;
using System.Globalization;

using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Prodocts
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/producttags")]
    public partial class ProductTag : BaseComponent
    {
        private string CusStatus { get; set; } = "";

        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        private MudTable<BrabeTia.Models.Products.ProductTag> table;
        private List<BrabeTia.Models.Products.ProductTag> data { get; set; } = new List<BrabeTia.Models.Products.ProductTag>();
        private string searchString;
        private BrabeTia.Models.Products.ProductTag selectedData;
        //Init
        protected override void OnInitialized()
        {
            getInitData();
            items = _commonService.GetBreadcrumbItem(88);
        }
        //搜尋
        private void OnSearch(string text)
        {
            searchString = text;
            // Every search starts from the full list, because earlier filters replaced data and
            // cannot be undone in memory.
            getInitData();
            if (string.IsNullOrEmpty(text)) { return; }
            // The filter runs in memory on the reloaded list, and string.Contains compares
            // ordinally, so "Tag" does not match "tag".
            data = data.Where(e => e.ProductTagName.Contains(searchString) && e.LCID == CultureInfo.CurrentCulture.LCID).ToList();
        }
        //新增
        private async Task Create()
        {
            // Key 0 marks the row as unsaved, so both save methods insert it. Index 0 puts it at
            // the top, ahead of the newest stored key.
            await Task.Run(() => data.Insert(0, new BrabeTia.Models.Products.ProductTag() { ProductTagName = "", LCID = CultureInfo.CurrentCulture.LCID }));
        }
        //儲存單筆資料
        private async Task SaveOne(MouseEventArgs mouseEventArgs)
        {
            using var context = new BrabeTiaContext(_dbOptions);

            // A key of 0 means the row has never been stored. The new entity copies only the name
            // and LCID, so the database assigns the key.
            if (selectedData.ProductTagKey == 0)
            {
                context.ProductTag.Add(new BrabeTia.Models.Products.ProductTag()
                {
                    ProductTagName = selectedData.ProductTagName,
                    LCID = selectedData.LCID
                });
            }
            else
            {
                // The Z.EntityFramework.Plus Update sends a set-based UPDATE at once without
                // loading the entity, so SaveChangesAsync below only writes the Add. The LCID is
                // left unchanged.
                context.ProductTag.Where(e => e.ProductTagKey == selectedData.ProductTagKey).Update(e => new BrabeTia.Models.Products.ProductTag()
                {
                    ProductTagName = selectedData.ProductTagName
                });
            }
            await context.SaveChangesAsync();
            // The reload replaces data with stored rows, so any other key-0 rows disappear.
            getInitData();
        }
        //儲存
        private async Task Save()
        {
            using var context = new BrabeTiaContext(_dbOptions);
            // The transaction spans the immediate batch updates and the queued inserts, so an
            // exception rolls back both.
            using var trans = context.Database.BeginTransaction();
            try
            {
                foreach (var item in data)
                {
                    if (item.ProductTagKey == 0)
                    {
                        context.ProductTag.Add(new BrabeTia.Models.Products.ProductTag()
                        {
                            ProductTagName = item.ProductTagName,
                            LCID = item.LCID
                        });
                    }
                    else
                    {
                        context.ProductTag.Where(e => e.ProductTagKey == item.ProductTagKey).Update(e => new BrabeTia.Models.Products.ProductTag()
                        {
                            ProductTagName = item.ProductTagName
                        });
                    }

                }
                // This writes only the queued Adds; each Update already ran inside the loop.
                context.SaveChanges();
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                // Only the stack trace is logged, not the exception message.
                Log.Error(ex.StackTrace);

                await _dialogService.ShowMessageBox(
            "",
            "失敗",
            yesText: "OK");
            }
            finally
            {
                // This runs on success and on failure alike, so after a failure the unsaved edits
                // are replaced by database contents.
                getInitData();
            }

        }
        //刪除
        private async Task Delete(BrabeTia.Models.Products.ProductTag data)
        {
            var result = await _dialogService.Show<DeleteConfirmDialog>().Result;
            if (result.Canceled)
            {
                return;
            }

            // An unsaved row exists only in the list and is just removed from it. A stored row is
            // deleted at once with a batch Delete on the injected _context, then the list is
            // reloaded.
            if (data.ProductTagKey == 0)
            {
                this.data.Remove(data);
            }
            else
            {
                _context.ProductTag.Where(e => e.ProductTagKey == data.ProductTagKey).Delete();
                await _context.SaveChangesAsync();
                getInitData();
            }
        }

        //更新畫面
        private void getInitData()
        {
            // AsNoTracking leaves the returned objects detached, so edits in the table only reach
            // the database through the save methods. With keys 3, 7 and 5 the order is 7, 5, 3.
            data = _context.ProductTag.AsNoTracking().Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).OrderByDescending(e => e.ProductTagKey).ToList();
        }
    }
}
