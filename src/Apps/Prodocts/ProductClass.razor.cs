/*
 * Lists the product classes under one parent in a server-paged MudTable for admins, with search,
 * sorting, adding, deleting, and copying selected rows to another culture. The route value
 * ParaentId picks the parent. OnInitialized resolves the parent's name for the header, and
 * ServerReload filters, counts, sorts and pages rows on a fresh database context for each table
 * request. The render methods build the toolbar, headers, rows and pager as fragments handed to
 * the table. After changing the search text or the data, OnSearch, Delete and CopyCulture reload
 * through the table reference captured while rendering.
 */
using BrabeTia.Common;
using BrabeTia.Models.Products;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using MudBlazor.Extensions;
using System.Globalization;
using Z.EntityFramework.Plus;
using Color = MudBlazor.Color;

namespace BrabeTia.Admin.Apps.Prodocts
{
    /// <summary>
    /// Both routes map here. On the bare route ParaentId arrives null, and OnInitialized turns it
    /// into the empty GUID that marks top-level classes.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/productclass")]
    [Route("/productclass/{ParaentId}")]
    public class ProductClass : BaseComponent
    {
        /// <summary>
        /// Kept as the raw route string. If it does not parse as a GUID, ServerReload applies no
        /// parent filter and lists classes from every level.
        /// </summary>
        [Parameter] public string ParaentId { get; set; } = Guid.Empty.ToString();
        string CusStatus { get; set; } = "";
        /// <summary>
        /// Stays empty at top level, and becomes null when no class has the parsed id.
        /// </summary>
        string ParaentName { get; set; } = "";
        List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        List<BrabeTia.Models.Products.ProductClass> data { get; set; } = new List<BrabeTia.Models.Products.ProductClass>();

        /// <summary>
        /// Rebound by SelectedItemsChanged, so the toolbar's copy button and CopyCulture both see
        /// the current selection.
        /// </summary>
        HashSet<BrabeTia.Models.Products.ProductClass> selectedItems = new HashSet<BrabeTia.Models.Products.ProductClass>();

        /// <summary>
        /// Assigned by the reference capture during rendering. It is null until the table has
        /// rendered once.
        /// </summary>
        MudTable<BrabeTia.Models.Products.ProductClass> table;
        //------------------
        private string searchString;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.AddAttribute(2, "ParaentName", ParaentName);
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(tableBuilder =>
            {
                tableBuilder.OpenComponent<MudTable<BrabeTia.Models.Products.ProductClass>>(7);
                tableBuilder.AddAttribute(8, "Hover", true);
                tableBuilder.AddAttribute(9, "Dense", false);
                tableBuilder.AddAttribute(10, "Striped", true);
                tableBuilder.AddAttribute(11, "MultiSelection", true);
                tableBuilder.AddAttribute(12, "Bordered", false);
                tableBuilder.AddAttribute(13, "FixedHeader", false);
                // Rows are never bound directly: the table calls ServerReload for every page
                // change, sort change or explicit reload.
                tableBuilder.AddAttribute(14, "ServerData", new Func<TableState, CancellationToken, Task<TableData<BrabeTia.Models.Products.ProductClass>>>(ServerReload));
                tableBuilder.AddAttribute(15, "RowsPerPage", _settingService.GetSetting().RowsPerPage);
                tableBuilder.AddAttribute(16, "SelectedItems", selectedItems);
                // Replacing the set triggers a re-render, so BuildToolBar shows or hides the copy
                // button to match the selection.
                tableBuilder.AddAttribute(17, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<BrabeTia.Models.Products.ProductClass>>(this, value => selectedItems = value));
                tableBuilder.AddAttribute(18, "ToolBarContent", (RenderFragment)BuildToolBar);
                tableBuilder.AddAttribute(19, "HeaderContent", (RenderFragment)BuildHeader);
                // Each row's fragment hands its entity to BuildRow.
                tableBuilder.AddAttribute(20, "RowTemplate", (RenderFragment<BrabeTia.Models.Products.ProductClass>)(row => rowBuilder => BuildRow(rowBuilder, row)));
                tableBuilder.AddAttribute(21, "PagerContent", (RenderFragment)BuildPager);
                // OnSearch, Delete and CopyCulture call ReloadServerData through this reference.
                tableBuilder.AddComponentReferenceCapture(22, value => table = (MudTable<BrabeTia.Models.Products.ProductClass>)value);
                tableBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildToolBar(RenderTreeBuilder builder)
        {
            // Copying needs at least one selected row, so the button is omitted when nothing is
            // selected.
            if (selectedItems.Any())
            {
                builder.OpenComponent<MudButton>(0);
                builder.AddAttribute(1, "Variant", Variant.Filled);
                builder.AddAttribute(2, "Color", Color.Primary);
                builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyCulture));
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, "複製")));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudTooltip>(6);
            builder.AddAttribute(7, "Text", "新增");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudIconButton>(9);
                content.AddAttribute(10, "Icon", Icons.Material.Outlined.Add);
                content.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(12);
            builder.CloseComponent();

            // No Value is bound; each value the field commits goes to OnSearch, which stores it
            // and reloads.
            builder.OpenComponent<MudTextField<string>>(13);
            builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearch));
            builder.AddAttribute(15, "Placeholder", "Search");
            builder.AddAttribute(16, "Adornment", Adornment.Start);
            builder.AddAttribute(17, "AdornmentIcon", Icons.Material.Filled.Search);
            builder.AddAttribute(18, "IconSize", Size.Medium);
            builder.AddAttribute(19, "Class", "mt-0");
            builder.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            // Sequences step by ten because AddSortHeader uses sequence, sequence + 1 and sequence
            // + 2 for each header.
            AddSortHeader(builder, 0, "分類名稱", "ProductClassName", x => x.ProductClassName);
            AddSortHeader(builder, 10, "排序", "SortBy", x => x.SortBy);
            // Without a sort label, ServerReload's switch has no matching case, so this column
            // keeps the SortBy order.
            AddSortHeader(builder, 20, "是否啟用", null, x => x.SortBy);

            // Unlabelled header over the per-row action buttons.
            builder.OpenComponent<MudTh>(30);
            builder.AddAttribute(31, "Style", "text-align:center");
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one centred header cell. The sort label only reaches the table's state when it is
        /// non-null, and ServerReload sorts on the server using that label.
        /// </summary>
        private void AddSortHeader(RenderTreeBuilder builder, int sequence, string title, string sortLabel, Func<BrabeTia.Models.Products.ProductClass, object> sortBy)
        {
            builder.OpenComponent<MudTh>(sequence);
            builder.AddAttribute(sequence + 1, "Style", "text-align:center");
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTableSortLabel<BrabeTia.Models.Products.ProductClass>>(0);
                if (sortLabel != null)
                    content.AddAttribute(1, "SortLabel", sortLabel);
                content.AddAttribute(2, "SortBy", sortBy);
                content.AddAttribute(3, "ChildContent", (RenderFragment)(label => label.AddContent(4, title)));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildRow(RenderTreeBuilder builder, BrabeTia.Models.Products.ProductClass context)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", "分類名稱");
            builder.AddAttribute(2, "Style", "text-align:center");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                // Runs one query on the shared context for every row, each time the cell renders.
                // This is why ServerReload uses its own context.
                if (_context.ProductClass.Where(e => e.ParaentId == context.ProductClassId).Any())
                {
                    content.OpenElement(4, "a");
                    content.AddAttribute(5, "style", "color: #0056b3;");
                    content.AddAttribute(6, "target", "_blank");
                    // Reopens this page in a new tab with the clicked class as parent, so only
                    // classes that have children become links.
                    content.AddAttribute(7, "href", "/productclass/" + context.ProductClassId.ToString());
                    content.AddContent(8, context.ProductClassName);
                    content.CloseElement();
                    return;
                }
                content.AddContent(9, context.ProductClassName);
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(10);
            builder.AddAttribute(11, "DataLabel", "排序");
            builder.AddAttribute(12, "Style", "text-align:center");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(14, context.SortBy)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(15);
            builder.AddAttribute(16, "DataLabel", "是否啟用");
            builder.AddAttribute(17, "Style", "text-align:center");
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudSwitch<bool>>(19);
                content.AddAttribute(20, "Color", Color.Primary);
                // Display only: the switch is read-only, and the active flag is changed on the
                // class's own page.
                content.AddAttribute(21, "ReadOnly", true);
                content.AddAttribute(22, "Value", context.IsActive);
                content.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => context.IsActive = value));
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(24);
            builder.AddAttribute(25, "DataLabel", "");
            builder.AddAttribute(26, "Style", "text-align:center");
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(content =>
            {
                // The class equal to Constants.預設產品分類 gets no delete button. Delete repeats this
                // check.
                if (context.ProductClassId != Constants.預設產品分類)
                {
                    content.OpenComponent<MudTooltip>(28);
                    content.AddAttribute(29, "Text", "Delete");
                    content.AddAttribute(30, "ChildContent", (RenderFragment)(tip =>
                    {
                        tip.OpenComponent<MudIconButton>(31);
                        tip.AddAttribute(32, "Icon", Icons.Material.Filled.Delete);
                        tip.AddAttribute(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                        tip.CloseComponent();
                    }));
                    content.CloseComponent();
                }

                content.OpenComponent<MudButton>(34);
                // The spec page is addressed by ProductClassKey, while the view page below uses
                // ProductClassId.
                content.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo("/spec/" + context.ProductClassKey.ToString(), false)));
                content.AddAttribute(36, "ChildContent", (RenderFragment)(label => label.AddContent(37, "設定規格")));
                content.CloseComponent();

                content.OpenComponent<MudButton>(38);
                content.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo("/productclass/data/" + context.ProductClassId.ToString(), false)));
                content.AddAttribute(40, "ChildContent", (RenderFragment)(label => label.AddContent(41, "檢視")));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildPager(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTablePager>(0);
            builder.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // The router leaves ParaentId null on /productclass; that is the top level.
            ParaentId ??= Guid.Empty.ToString();
            // A route value that is not a GUID names no parent, as in ServerReload.
            if (Guid.TryParse(ParaentId, out var pid) && pid != Guid.Empty)
            {
                // Read without tracking because the name is only shown. FirstOrDefault yields null
                // if the id matches no class.
                ParaentName = _context.ProductClass.AsNoTracking().Where(e => e.ProductClassId == pid).Select(e => e.ProductClassName).FirstOrDefault();
            }
            items = _commonService.GetBreadcrumbItemRe(504);
        }

        //------------------

        private void OnSearch(string text)
        {
            searchString = text;
            // ServerReload reads searchString on this reload, so the new filter applies to the
            // count and the page together.
            table.ReloadServerData();
        }

        private async Task Add()
        {
            await Task.Run(() =>
            {
                // Opens the same data page as the row's view button, but with a newly generated
                // GUID instead of an existing class id.
                _navigation.NavigateTo("/productclass/data/" + Guid.NewGuid().ToString(), false);
            });
        }

        //------------------

        private async Task<TableData<BrabeTia.Models.Products.ProductClass>> ServerReload(TableState state, CancellationToken cancellationToken)
        {
            // Rows start ordered by SortBy. A header sort is applied after this ordering, and with
            // no sort label the SortBy order is kept.
            // Its own context: the rows query the shared one while they render during this load.
            using var context = _dbContextFactory.CreateDbContext();
            IQueryable<BrabeTia.Models.Products.ProductClass> query = context.ProductClass.OrderBy(e => e.SortBy);

            // At top level the empty GUID matches rows whose ParaentId is Guid.Empty.
            if (Guid.TryParse(ParaentId, out var parentGuid))
                query = query.Where(e => e.ParaentId == parentGuid);

            if (!string.IsNullOrEmpty(searchString))
            {
                // Matches names containing the text anywhere; EF translates Contains into the
                // database's own comparison.
                query = query.Where(e => e.ProductClassName.Contains(searchString));
            }

            // Counted after filtering but before sorting and paging, so the pager sees the total
            // across all pages. For example, 35 matches with a page size of 10 give four pages.
            var totalItems = query.Count();
            switch (state.SortLabel)
            {
                case "ProductClassName":
                    query = query.OrderByDirection(state.SortDirection, e => e.ProductClassName);
                    break;
                case "SortBy":
                    query = query.OrderByDirection(state.SortDirection, e => e.SortBy);
                    break;
                default:

                    break;
            }

            // Page is zero-based: page 2 with a page size of 10 skips 20 rows and returns rows 21
            // to 30.
            var pagedData = await query.Skip(state.Page * state.PageSize).Take(state.PageSize).ToListAsync();

            return new TableData<BrabeTia.Models.Products.ProductClass>() { TotalItems = totalItems, Items = pagedData };
        }


        private async Task Delete(BrabeTia.Models.Products.ProductClass data)
        {
            // For the class equal to Constants.預設產品分類 nothing is deleted, but the table still
            // reloads below.
            if (data.ProductClassId != Constants.預設產品分類)
            {
                // Child classes are checked first, then product links. Either check shows its
                // message and stops before any deletion.
                if (_context.ProductClass.Where(e => e.ParaentId == data.ProductClassId).Any())
                {
                    await _dialogService.ShowMessageBox(
                        "",
                        "底下尚有分類，不可刪除");
                    return;
                }

                if (_context.ProductToClass.Where(e => e.ProductClassId == data.ProductClassId).Any())
                {
                    await _dialogService.ShowMessageBox(
                            "",
                            "底下尚有項目，不可刪除");
                    return;
                }

                // The user must confirm; a cancelled dialog leaves the data untouched and skips
                // the reload.
                var dialog = _dialogService.Show<DeleteConfirmDialog>(); //開啟提示是否刪除
                var result = await dialog.Result;
                if (result.Canceled)
                    return;

                // Z.EntityFramework.Plus Delete issues a batch delete straight to the database
                // without loading entities. The deletion is matched on ProductClassKey, whereas
                // the checks above use ProductClassId.
                _context.ProductClass.Where(e => e.ProductClassKey == data.ProductClassKey).Delete();
                _context.ProductToClass.Where(e => e.ProductClassId == data.ProductClassId).Delete();
                // The batch deletes have already run; this saves only changes still tracked on the
                // shared context.
                await _context.SaveChangesAsync();
            }
            // Reloads whether or not anything was deleted, so the current page reflects the
            // database.
            await table.ReloadServerData();
        }

        protected async Task CopyCulture()
        {
            var dialog = _dialogService.Show<CopyCultureDialog>();
            var result = await dialog.Result;
            if (!result.Canceled)
            {
                // Data that is not a CultureInfo becomes null, and that null is passed on to the
                // copy service unchanged.
                CultureInfo? targetCulture = result.Data as CultureInfo;
                // Copies every row currently selected, which can include rows selected on earlier
                // pages of the table.
                var success = _copyCultureService.CopyProductClass(targetCulture, selectedItems);
                // Shows the service's header and message with only an OK button and no dialog
                // header.
                await _dialogService.ShowMessageBox(
                    success.Header,
                    success.DefaultMessage,
                    yesText: "OK", cancelText: null, options: new DialogOptions() { NoHeader = true });
                // Reloads so any copied classes that match the current parent and search appear in
                // the list.
                await table.ReloadServerData();
            }
        }
    }
}
