/*
 * Admin page for listing, adding, editing and deleting event catalog rows, each with a sort value
 * and a name. Rows are read from the shared _context into the data list, and new rows are added
 * there with key 0, living only in memory until SaveOne or Save writes them. Writes use a fresh
 * BrabeTiaContext built from _dbOptions: key 0 means insert and any other key means an update by
 * key. After each save or delete, data is reloaded from the database, replacing the in-memory
 * list.
 */
using BrabeTia.Context;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using BrabeTia.Shares.Shared;
using Serilog;
using System;
using System.Linq;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;
using Microsoft.AspNetCore.Components.Web;

namespace BrabeTia.Admin.Apps.Options
{
    [Authorize(Roles = "Admin")]
    [Route("/options/ecatalog")]
    [Layout(typeof(MainLayout))]
    public partial class EventCatalog : OptionsBase
    {
        /// <summary>
        /// 麵包屑
        /// </summary>
        private List<BreadcrumbItem> items = new();
        private MudTable<Models.CMS.EventCatalog> table;
        /// <summary>
        /// Working list of rows; entries with EventCatalogKey 0 are unsaved additions made by
        /// Create.
        /// </summary>
        private List<Models.CMS.EventCatalog> data { get; set; } = new();
        /// <summary>
        /// 搜尋文字
        /// </summary>
        private string searchString;
        /// <summary>
        /// 選取的類別資料集
        /// </summary>
        private Models.CMS.EventCatalog selectedData;
        private string CusStatus { get; set; } = "";
        #region 覆寫方法
        /// <summary>
        /// 初始化
        /// </summary>
        protected override void OnInitialized()
        {
            //進入常態作業
            data = _context.EventCatalog.AsNoTracking().OrderByDescending(e => e.Sort).ToList();

            items = _commonService.GetBreadcrumbItem(85);//麵包屑
        }
        #endregion
        #region 搜尋
        /// <summary>
        /// 搜尋
        /// </summary>
        /// <param name="text"></param>
        private void OnSearch(string text)
        {
            searchString = text;
            if (string.IsNullOrEmpty(text))
            {
                // An empty search reloads every row in database order, without the descending Sort
                // used on first load.
                data = _context.EventCatalog.AsNoTracking().ToList();
            }
            else
            {
                // All rows are loaded first and then filtered in memory with a case-sensitive
                // Contains; rows with a null name never match.
                data = _context.EventCatalog.AsNoTracking().ToList().Where(e => e.EventCatalogName != null && e.EventCatalogName.Contains(searchString)).ToList();
            }
        }
        #endregion
        #region 事件
        /// <summary>
        /// 新增
        /// </summary>
        private async Task Create()
        {
            // Takes the highest Sort in the list, or 0 when the list is empty, so Sorts 5 and 3
            // give a new row with Sort 6, and an empty list gives 1.
            int? sort = data.OrderByDescending(e => e.Sort).Select(e => e.Sort).DefaultIfEmpty(0).First();
            // The new row goes to the top of the list with key 0, so it is not written until a
            // save runs.
            data.Insert(0, new Models.CMS.EventCatalog() { Sort = sort + 1 });
            await Task.Run(() => { });
        }
        /// <summary>
        /// 異動單筆
        /// </summary>
        private async Task SaveOne(MouseEventArgs mouseEventArgs)
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                // selectedData must be set before this runs; key 0 inserts only Sort and name, any
                // other key updates those two columns on the matching row.
                if (selectedData.EventCatalogKey == 0)
                    context.EventCatalog.Add(new Models.CMS.EventCatalog() { Sort = selectedData.Sort, EventCatalogName = selectedData.EventCatalogName });
                else
                    context.EventCatalog.Where(e => e.EventCatalogKey == selectedData.EventCatalogKey).Update(e =>
                    new Models.CMS.EventCatalog()
                    {
                        Sort = selectedData.Sort,
                        EventCatalogName = selectedData.EventCatalogName,
                    });
                await context.SaveChangesAsync();
            }
            // The reload drops any other unsaved key 0 rows still in the list.
            data = _context.EventCatalog.AsNoTracking().ToList();
        }
        /// <summary>
        /// 批次異動
        /// </summary>
        private async Task Save()
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                using (var trans = context.Database.BeginTransaction())
                {
                    try
                    {
                        foreach (var item in data)
                        {
                            // Every row in the list is written, not only changed ones, with the
                            // same insert or update rule as SaveOne.
                            if (item.EventCatalogKey == 0)
                                context.EventCatalog.Add(new Models.CMS.EventCatalog() { Sort = item.Sort, EventCatalogName = item.EventCatalogName });
                            else
                                context.EventCatalog.Where(e => e.EventCatalogKey == item.EventCatalogKey).Update(e =>
                                new Models.CMS.EventCatalog()
                                {
                                    Sort = item.Sort,
                                    EventCatalogName = item.EventCatalogName,
                                });
                        }
                        context.SaveChanges();
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // On any failure the transaction is rolled back, the stack trace is logged
                        // and a message box with the title 失敗 is shown.
                        trans.Rollback();
                        Log.Error(ex.StackTrace);
                        await _dialogService.ShowMessageBox(@"", "失敗", "OK");
                    }
                    finally
                    {
                        // Runs on success and failure alike, so unsaved rows disappear from the
                        // list either way.
                        data = _context.EventCatalog.AsNoTracking().ToList();
                    }
                }
            }
        }
        /// <summary>
        /// 刪除
        /// </summary>
        private async Task Delete(Models.CMS.EventCatalog data)
        {
            bool? result = await _dialogService.ShowMessageBox("確認", "是否刪除", "是", "", "否", new DialogOptions { NoHeader = true });
            // Only the 是 button gives true; 否 or closing the box leaves the row untouched.
            if (result == true)
            {
                // A key 0 row exists only in the list, so removing it there is enough; the
                // parameter shadows the field, hence this.data.
                if (data.EventCatalogKey == 0)
                {
                    this.data.Remove(data);
                }
                else
                {
                    _context.EventCatalog.Where(e => e.EventCatalogKey == data.EventCatalogKey).Delete();
                    await _context.SaveChangesAsync();
                    // After deleting by key through _context, the list is reloaded in descending
                    // Sort order.
                    this.data = _context.EventCatalog.AsNoTracking().OrderByDescending(e => e.Sort).ToList();
                }
            }
        }
        #endregion
    }
}
