/*
 * An admin-only Blazor page that lists zone records in an editable MudBlazor table, with the
 * component tree built by hand in BuildRenderTree rather than from markup. OnInitialized fills the
 * data list from the page-wide context. The toolbar adds unsaved rows in memory through Create and
 * filters through OnSearch. Committing an inline edit goes to SaveOne, and each row's delete
 * button goes to Delete. A ZoneKey of 0 marks a row that exists only in memory, and each database
 * write ends by replacing data with a fresh no-tracking query, so the table shows stored state.
 */
using BrabeTia.Context;
using BrabeTia.Models.Customers;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;
using ZoneEntity = BrabeTia.Models.Customers.Zones;

namespace BrabeTia.Admin.Apps.Options
{
    /// <summary>
    /// Only users in the Admin role reach this page, which MainLayout wraps and which is served at
    /// /options/zones.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/options/zones")]
    public class Zones : OptionsBase
    {
        private string CusStatus { get; set; } = "";
        /// <summary>
        /// Breadcrumb entries, filled in OnInitialized and handed to PageHeader on each render.
        /// </summary>
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// The table's Items source, read at render time. Reloads replace the whole list, while
        /// Create and the unsaved-row branch of Delete change it in place.
        /// </summary>
        private List<ZoneEntity> data { get; set; } = new List<ZoneEntity>();
        /// <summary>
        /// Assigned by the reference capture at the end of the table's attributes, so it stays null
        /// until the table has rendered once.
        /// </summary>
        private MudTable<ZoneEntity> table;
        /// <summary>
        /// Kept in step with the table through SelectedItemChanged. SaveOne reads its ZoneKey
        /// directly, so a row must be selected before an edit is committed.
        /// </summary>
        private ZoneEntity selectedData;

        /// <summary>
        /// Sequence numbers run as fixed constants from 0 to 102, and Blazor's diff matches frames
        /// by them. Any new element or attribute needs its own unused number, and existing numbers
        /// must not be reused or reordered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n");
            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<MudTable<ZoneEntity>>(7);
                containerBuilder.AddAttribute(8, "Dense", false);
                containerBuilder.AddAttribute(9, "Hover", true);
                // The current data reference is passed on each render, so reassigning the field is
                // enough for the table to show new rows.
                containerBuilder.AddAttribute(10, "Items", data);
                containerBuilder.AddAttribute(11, "FixedHeader", true);
                containerBuilder.AddAttribute(12, "Striped", false);
                containerBuilder.AddAttribute(13, "ReadOnly", false);
                containerBuilder.AddAttribute(14, "Height", "400px");
                // By the time this fires, the editing template's ValueChanged handlers have
                // already written the new values into the row object, and SaveOne reads them
                // through selectedData.
                containerBuilder.AddAttribute(15, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveOne));
                containerBuilder.AddAttribute(16, "SelectedItem", selectedData);
                // Completes the two-way binding of the selected row, because SelectedItem alone
                // only pushes the value into the table.
                containerBuilder.AddAttribute(17, "SelectedItemChanged", EventCallback.Factory.Create<ZoneEntity>(this, value => selectedData = value));
                containerBuilder.AddAttribute(18, "ToolBarContent", (RenderFragment)(toolBarBuilder =>
                {
                    toolBarBuilder.OpenComponent<MudTooltip>(19);
                    toolBarBuilder.AddAttribute(20, "Text", "新增");
                    toolBarBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(tooltipBuilder =>
                    {
                        tooltipBuilder.OpenComponent<MudIconButton>(22);
                        tooltipBuilder.AddAttribute(23, "Icon", Icons.Material.Outlined.Add);
                        tooltipBuilder.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Create));
                        tooltipBuilder.CloseComponent();
                    }));
                    toolBarBuilder.CloseComponent();
                    toolBarBuilder.AddMarkupContent(25, "\n            ");
                    toolBarBuilder.OpenComponent<MudSpacer>(26);
                    toolBarBuilder.CloseComponent();
                    toolBarBuilder.AddMarkupContent(27, "\n            ");
                    toolBarBuilder.OpenComponent<MudTextField<string>>(28);
                    // No Value attribute is bound, so the field keeps its own text, and each value
                    // change reruns OnSearch with the new term.
                    toolBarBuilder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<string>(this, s => OnSearch(s)));
                    toolBarBuilder.AddAttribute(30, "Placeholder", "Search");
                    toolBarBuilder.AddAttribute(31, "Adornment", Adornment.Start);
                    toolBarBuilder.AddAttribute(32, "AdornmentIcon", Icons.Material.Filled.Search);
                    toolBarBuilder.AddAttribute(33, "IconSize", Size.Medium);
                    toolBarBuilder.AddAttribute(34, "Class", "mt-0");
                    toolBarBuilder.CloseComponent();
                }));
                containerBuilder.AddAttribute(35, "HeaderContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<MudTh>(36);
                    headerBuilder.AddAttribute(37, "Style", "text-align:center");
                    headerBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(thBuilder =>
                    {
                        thBuilder.OpenComponent<MudTableSortLabel<ZoneEntity>>(39);
                        thBuilder.AddAttribute(40, "SortLabel", "ZoneName");
                        // Sorting is done client-side by the table, using this selector over the
                        // loaded rows.
                        thBuilder.AddAttribute(41, "SortBy", new Func<ZoneEntity, object>(x => x.ZoneName));
                        thBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.AddMarkupContent(43, "區域名稱");
                        }));
                        thBuilder.CloseComponent();
                    }));
                    headerBuilder.CloseComponent();
                    headerBuilder.AddMarkupContent(44, "\n            ");
                    headerBuilder.OpenComponent<MudTh>(45);
                    headerBuilder.AddAttribute(46, "Style", "text-align:center");
                    headerBuilder.AddAttribute(47, "ChildContent", (RenderFragment)(thBuilder =>
                    {
                        thBuilder.OpenComponent<MudTableSortLabel<ZoneEntity>>(48);
                        thBuilder.AddAttribute(49, "SortLabel", "SortBy");
                        thBuilder.AddAttribute(50, "SortBy", new Func<ZoneEntity, object>(x => x.SortBy));
                        thBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.AddMarkupContent(52, "排序");
                        }));
                        thBuilder.CloseComponent();
                    }));
                    headerBuilder.CloseComponent();
                    headerBuilder.AddMarkupContent(53, "\n            ");
                    // An untitled header cell that lines up with the delete-button column in each
                    // row.
                    headerBuilder.OpenComponent<MudTh>(54);
                    headerBuilder.AddAttribute(55, "Style", "text-align:center");
                    headerBuilder.CloseComponent();
                }));
                // A fragment built once per item; zone is the row's own object from data.
                containerBuilder.AddAttribute(56, "RowTemplate", (RenderFragment<ZoneEntity>)(zone => rowBuilder =>
                {
                    rowBuilder.OpenComponent<MudTd>(57);
                    rowBuilder.AddAttribute(58, "DataLabel", "區域名稱");
                    rowBuilder.AddAttribute(59, "Style", "text-align:center");
                    rowBuilder.AddAttribute(60, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        tdBuilder.AddContent(61, zone.ZoneName);
                    }));
                    rowBuilder.CloseComponent();
                    rowBuilder.AddMarkupContent(62, "\n            ");
                    rowBuilder.OpenComponent<MudTd>(63);
                    rowBuilder.AddAttribute(64, "DataLabel", "排序");
                    rowBuilder.AddAttribute(65, "Style", "text-align:center");
                    rowBuilder.AddAttribute(66, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        tdBuilder.AddContent(67, zone.SortBy);
                    }));
                    rowBuilder.CloseComponent();
                    rowBuilder.AddMarkupContent(68, "\n            ");
                    rowBuilder.OpenComponent<MudTd>(69);
                    rowBuilder.AddAttribute(70, "DataLabel", "");
                    rowBuilder.AddAttribute(71, "Style", "text-align:center");
                    rowBuilder.AddAttribute(72, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        tdBuilder.OpenComponent<MudTooltip>(73);
                        tdBuilder.AddAttribute(74, "Text", "Delete");
                        tdBuilder.AddAttribute(75, "ChildContent", (RenderFragment)(tooltipBuilder =>
                        {
                            tooltipBuilder.OpenComponent<MudIconButton>(76);
                            tooltipBuilder.AddAttribute(77, "Icon", Icons.Material.Filled.Delete);
                            // The lambda captures this row's zone, so Delete receives the exact
                            // instance shown. That matters for unsaved rows, which are removed by
                            // reference.
                            tooltipBuilder.AddAttribute(78, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(zone)));
                            tooltipBuilder.CloseComponent();
                        }));
                        tdBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                // Edits write straight into the row object held in data, so the in-memory list
                // changes before SaveOne persists anything.
                containerBuilder.AddAttribute(79, "RowEditingTemplate", (RenderFragment<ZoneEntity>)(zone => rowBuilder =>
                {
                    rowBuilder.OpenComponent<MudTd>(80);
                    rowBuilder.AddAttribute(81, "DataLabel", "區域名稱");
                    rowBuilder.AddAttribute(82, "Style", "text-align:center");
                    rowBuilder.AddAttribute(83, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        tdBuilder.OpenComponent<MudTextField<string>>(84);
                        tdBuilder.AddAttribute(85, "Variant", Variant.Text);
                        tdBuilder.AddAttribute(86, "Style", "text-align:center");
                        tdBuilder.AddAttribute(87, "Value", zone.ZoneName);
                        tdBuilder.AddAttribute(88, "ValueChanged", EventCallback.Factory.Create<string>(this, value => zone.ZoneName = value));
                        tdBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                    rowBuilder.AddMarkupContent(89, "\n            ");
                    rowBuilder.OpenComponent<MudTd>(90);
                    rowBuilder.AddAttribute(91, "DataLabel", "排序");
                    rowBuilder.AddAttribute(92, "Style", "text-align:center");
                    rowBuilder.AddAttribute(93, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        // Typed as int to match SortBy, with a numeric input type.
                        tdBuilder.OpenComponent<MudTextField<int>>(94);
                        tdBuilder.AddAttribute(95, "InputType", InputType.Number);
                        tdBuilder.AddAttribute(96, "Style", "text-align:center");
                        tdBuilder.AddAttribute(97, "Value", zone.SortBy);
                        tdBuilder.AddAttribute(98, "ValueChanged", EventCallback.Factory.Create<int>(this, value => zone.SortBy = value));
                        tdBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                containerBuilder.AddAttribute(99, "PagerContent", (RenderFragment)(pagerBuilder =>
                {
                    pagerBuilder.OpenComponent<MudTablePager>(100);
                    // Page-size choices for the pager come from the options service.
                    pagerBuilder.AddAttribute(101, "PageSizeOptions", _optionsService.GetPageCount());
                    pagerBuilder.CloseComponent();
                }));
                // Casts the captured reference so the table field can be used with its generic
                // type.
                containerBuilder.AddComponentReferenceCapture(102, reference => table = (MudTable<ZoneEntity>)reference);
                containerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// OnInitialized
        /// </summary>
        protected override void OnInitialized()
        {
            // The page-wide context loads all zones newest key first; this list is what the table
            // shows until a later reload replaces it.
            data = _context.Zones.AsNoTracking().OrderByDescending(e => e.ZoneKey).ToList();
            //麵包屑列表
            items = _commonService.GetBreadcrumbItem(53);
        }

        /// <summary>
        /// The last search term; the filter lambda in OnSearch reads this field rather than the
        /// parameter.
        /// </summary>
        private string searchString;

        /// <summary>
        /// A non-empty term filters every zone of the database by name; an empty term reloads every
        /// zone.
        /// </summary>
        private void OnSearch(string text)
        {
            searchString = text;
            if (string.IsNullOrEmpty(text))
            {
                // This reload has no ordering, so rows come back in the database's order rather
                // than the newest-key-first order used by OnInitialized.
                data = _context.Zones.AsNoTracking().ToList();
            }
            else
            {
                // ToList runs before Where, so every row is fetched and filtered in memory with an
                // ordinal, case-sensitive Contains. For example, "North" matches "North Gate" but
                // not "north gate". Rows with a null name are skipped, and unsaved rows are
                // dropped from the list.
                data = _context.Zones.AsNoTracking().ToList().Where(e => e.ZoneName != null && e.ZoneName.Contains(searchString)).ToList();
            }
        }

        /// <summary>
        /// Adds a row only in memory; nothing reaches the database until SaveOne or Save writes it.
        /// </summary>
        private async Task Create()
        {
            //取目前最大的排序數+1，作為新建資料的排序數
            var newSortBy = data.OrderByDescending(e => e.SortBy).Select(e => e.SortBy).DefaultIfEmpty(0).First();
            // Example: with SortBy values 3, 7 and 5, the maximum is 7 and the new row gets 8.
            // With an empty list, DefaultIfEmpty yields 0, so the first row gets 1. The ZoneKey
            // stays at its default of 0, which marks the row as unsaved.
            var newData = new ZoneEntity { SortBy = newSortBy + 1 };
            data.Insert(0, newData);

            // Reorders by ascending ZoneKey, so rows with key 0 come ahead of rows with larger
            // keys, as in 0, 12, 5 becoming 0, 5, 12. OrderBy is stable, so among several unsaved
            // rows the one just inserted at index 0 stays first.
            await Task.Run(() =>
            {
                data = data.OrderBy(e => e.ZoneKey).ToList();
            });
        }

        /// <summary>
        /// SaveOne
        /// </summary>
        /// <param name="mouseEventArgs"></param>
        /// <returns></returns>
        private async Task SaveOne(MouseEventArgs mouseEventArgs)
        {
            // A short-lived context built from _dbOptions, separate from the page-wide _context
            // and disposed when the method returns.
            using var context = new BrabeTiaContext(_dbOptions);

            // Zero means the row was created by Create and is not yet stored.
            if (selectedData.ZoneKey == 0)
            {
                // A fresh entity copying only SortBy and ZoneName is added, so the row object in
                // data is never tracked here and keeps key 0 until the reload replaces it.
                context.Zones.Add(new ZoneEntity { SortBy = selectedData.SortBy, ZoneName = selectedData.ZoneName });
            }
            else
            {
                // The Z.EntityFramework.Plus batch Update runs an UPDATE statement at once instead
                // of going through the change tracker.
                context.Zones.Where(e => e.ZoneKey == selectedData.ZoneKey).Update(e => new ZoneEntity
                {
                    SortBy = selectedData.SortBy,
                    ZoneName = selectedData.ZoneName,
                });
            }
            // Persists the Add from the branch above; the Update branch has already run by this
            // point.
            await context.SaveChangesAsync();

            // Replaces every row, unsaved ones included, with what the database now holds, in no
            // set order.
            data = _context.Zones.AsNoTracking().ToList();
        }

        /// <summary>
        /// 儲存
        /// </summary>
        private async Task Save()
        {
            // Writes every row of data in one pass, using the same rule as SaveOne: key 0 adds a
            // record, and any other key updates the record with that key.
            using var context = new BrabeTiaContext(_dbOptions);
            // The transaction brackets the pass, so Commit runs only after SaveChanges succeeds.
            using var trans = context.Database.BeginTransaction();

            try
            {
                //直接跑foreach異動
                foreach (var item in data)
                {
                    //資料是新增 ZoneKey是0
                    if (item.ZoneKey == 0)
                    {
                        context.Zones.Add(new ZoneEntity { SortBy = item.SortBy, ZoneName = item.ZoneName });
                    }
                    else
                    {
                        context.Zones.Where(e => e.ZoneKey == item.ZoneKey).Update(e => new ZoneEntity
                        {
                            SortBy = item.SortBy,
                            ZoneName = item.ZoneName,
                        });
                    }
                }

                // Stores all the added rows queued in the loop.
                context.SaveChanges();
                trans.Commit();
            }
            catch (Exception e)
            {
                // Rollback runs on any exception. Only the stack trace is logged, and the user
                // sees a message box; the exception is not rethrown.
                trans.Rollback();
                Serilog.Log.Error(e.StackTrace);
                await _dialogService.ShowMessageBox("", "失敗");
            }
            finally
            {
                // Runs on success and on failure alike, so the table always ends up showing stored
                // rows and unsaved rows are dropped.
                data = _context.Zones.AsNoTracking().ToList();
            }
        }

        /// <summary>
        /// 刪除
        /// </summary>
        /// <param name="data"></param>
        private async Task Delete(ZoneEntity data)
        {
            // Waits for the confirmation dialog to close before doing anything.
            var result = await _dialogService.Show<DeleteConfirmDialog>().Result;

            //如果選取取消則回傳
            if (result.Canceled)
            {
                return;
            }

            // An unsaved row exists only in the list, so it is removed by reference without a
            // database call.
            if (data.ZoneKey == 0)
            {
                this.data.Remove(data);
            }
            else
            {
                // The Z.EntityFramework.Plus batch Delete runs on the page-wide context and issues
                // its DELETE at once for the matching key.
                _context.Zones.Where(e => e.ZoneKey == data.ZoneKey).Delete();

                await _context.SaveChangesAsync();
                // Reloads newest key first, the same order OnInitialized uses.
                this.data = _context.Zones.AsNoTracking().OrderByDescending(e => e.ZoneKey).ToList();
            }
        }
    }
}
