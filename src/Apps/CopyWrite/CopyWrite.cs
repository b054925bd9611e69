/*
 * Shows an admin-only, paged list of copywriting entries and lets an admin search, sort, open, add
 * and delete them. The render tree places a breadcrumb header above a RouteTable whose ServerData
 * callback, ServerReload, queries the database each time the table needs rows. Page number and
 * sort settings are taken from the route and written back into the component's parameters. The
 * view button can therefore carry them to the detail page and back. The captured table reference
 * lets search and delete trigger a reload after the first render.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Core;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.CopyWrite
{
    /// <summary>
    /// The optional route segments let a link restore the page, sort direction and sort column; a
    /// URL with only a page number leaves SortLabel empty, so no saved sort is applied.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/copywrite/")]
    [Route("/copywrite/{CurrentPage:int}")]
    [Route("/copywrite/{CurrentPage:int}/{SoryType:int}")]
    [Route("/copywrite/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public class CopyWrite : BaseComponent
    {
        /// <summary>
        /// Set by the reference capture in BuildTable, so it is null until the first render;
        /// OnSearch and Delete call through it and rely on the table having rendered.
        /// </summary>
        private MudTable<CopyWriting> table = null!;
        [Parameter]
        public int CurrentPage { get; set; }
        [Parameter]
        public int SoryType { get; set; }
        /// <summary>
        /// Holds the sort column name the table reports; the only sortable header uses "SortBy".
        /// </summary>
        [Parameter]
        public string SortLabel { get; set; } = "";
        private List<BreadcrumbItem> items = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(4, "Class", "mt-4");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildTable);
            builder.CloseComponent();
        }

        /// <summary>
        /// The sequence numbers here and in the other builders are fixed per call site so Blazor
        /// can diff renders; they must stay constant and increasing within each builder.
        /// </summary>
        private void BuildTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RouteTable<CopyWriting>>(0);
            // The initial page comes from the route; ServerReload writes later page changes back
            // to CurrentPage.
            builder.AddAttribute(1, "CurrentPage", CurrentPage);
            // The cancellation token is dropped, so a superseded load is not cancelled.
            builder.AddAttribute(2, "ServerData", new Func<TableState, CancellationToken, Task<TableData<CopyWriting>>>((state, token) => ServerReload(state)));
            builder.AddAttribute(3, "Hover", false);
            builder.AddAttribute(4, "Striped", true);
            builder.AddAttribute(5, "ToolBarContent", (RenderFragment)BuildToolBar);
            builder.AddAttribute(6, "ColGroup", (RenderFragment)BuildColGroup);
            builder.AddAttribute(7, "HeaderContent", (RenderFragment)BuildHeader);
            builder.AddAttribute(8, "RowTemplate", (RenderFragment<CopyWriting>)BuildRow);
            builder.AddAttribute(9, "PagerContent", (RenderFragment)BuildPager);
            builder.AddComponentReferenceCapture(10, value => table = (MudTable<CopyWriting>)value);
            builder.CloseComponent();
        }

        private void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudIconButton>(0);
            builder.AddAttribute(1, "Icon", Icons.Material.Outlined.Add);
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(3);
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(4);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, s => OnSearch(s)));
            builder.AddAttribute(6, "Placeholder", "Search");
            builder.AddAttribute(7, "Adornment", Adornment.Start);
            builder.AddAttribute(8, "AdornmentIcon", Icons.Material.Filled.Search);
            builder.AddAttribute(9, "IconSize", Size.Medium);
            builder.AddAttribute(10, "Class", "mt-0");
            builder.CloseComponent();
        }

        private void BuildColGroup(RenderTreeBuilder builder)
        {
            // The first two columns take 40% each and the action column gets the remaining width.
            builder.AddMarkupContent(0, "<col style=\"width: 40%\">\n            <col style=\"width: 40%\">\n            <col>");
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, "分類名稱")));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudTableSortLabel<CopyWriting>>(0);
                // This label string reaches ServerReload as state.SortLabel and is stored in
                // SortLabel.
                b.AddAttribute(1, "SortLabel", "SortBy");
                b.AddAttribute(2, "ChildContent", (RenderFragment)(label => label.AddContent(0, "排序")));
                b.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, "動作")));
            builder.CloseComponent();
        }

        private RenderFragment BuildRow(CopyWriting context) => builder =>
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", "分類名稱");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, context.CopyWritingName)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(3);
            builder.AddAttribute(4, "DataLabel", "排序");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, context.SortBy)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(6);
            builder.AddAttribute(7, "DataLabel", "操作");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudButton>(0);
                // Passing CurrentPage, SoryType and SortLabel in the path lets the detail page
                // link back to the same list position, e.g. page 2 sorted by SortBy gives
                // /copywrite/data/{id}/2/{type}/SortBy.
                b.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/copywrite/data/{context.CopyWritingId}/{CurrentPage}/{SoryType}/{SortLabel}", false, false)));
                b.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "檢視")));
                b.CloseComponent();

                b.OpenComponent<MudTooltip>(3);
                b.AddAttribute(4, "Text", "Delete");
                b.AddAttribute(5, "ChildContent", (RenderFragment)(tip =>
                {
                    tip.OpenComponent<MudIconButton>(0);
                    tip.AddAttribute(1, "Icon", Icons.Material.Filled.Delete);
                    tip.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                    tip.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        };

        private void BuildPager(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTablePager>(0);
            // The page-size choices come from the options service rather than being fixed here.
            builder.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
            builder.CloseComponent();
        }

        private async Task<TableData<CopyWriting>> ServerReload(TableState state)
        {
            // Only rows without a UserinfoId and in the current UI culture's LCID are listed, with
            // SortBy as the base order; a user-owned row or one in another language never appears.
            IQueryable<CopyWriting> data = _context.CopyWriting.Where(a=>a.UserinfoId == null && a.LCID == CultureInfo.CurrentCulture.LCID).OrderBy(a=>a.SortBy);
            CurrentPage = state.Page;
            // A sort the table already holds wins and is saved into the parameters. With no table
            // sort, a sort from the route is pushed into the state, so a URL like
            // /copywrite/1/{type}/SortBy re-applies that column and direction.
            if (!string.IsNullOrEmpty(state.SortLabel))
            {
                SortLabel = state.SortLabel;
                // The direction round-trips as an int through the SortDirection enum, so SoryType
                // must hold a value that enum defines.
                SoryType = (int)state.SortDirection;
            }
            else if(!string.IsNullOrEmpty(SortLabel))
            {
                state.SortLabel = SortLabel;
                state.SortDirection = (SortDirection)SoryType;
            }

            // A null or empty search string leaves the query unfiltered; otherwise the name must
            // contain the text.
            if (!string.IsNullOrEmpty(searchString))
            {
                data = data.Where(e => e.CopyWritingName.Contains(searchString));
            }

            await Task.Run(() => { });
            // The filtered query and the table state go to ToMudTableDataAsync, which builds the
            // rows and total for the table.
            return await data.ToMudTableDataAsync(state);
        }

        protected override void OnInitialized()
        {
            // The breadcrumb trail is built once at initialization from the common service.
            this.items = _commonService.GetBreadcrumbItem(101);
            base.OnInitialized();
        }

        private async Task Add()
        {
            // A new GUID goes in the id segment, so the detail page gets an id that no listed row
            // has.
            await Task.Run(() => _navigation.NavigateTo("/copywrite/data/" + Guid.NewGuid().ToString(), false, false));
        }

        private string? searchString;

        private void OnSearch(string text)
        {
            searchString = text;
            // The search text is stored before the reload so ServerReload reads the new value.
            table.ReloadServerData();
        }

        protected async Task Delete(CopyWriting data)
        {
            // Nothing is deleted unless the confirm dialog closes without being cancelled.
            var dialog = _dialogService.Show<DeleteConfirmDialog>();
            var result = await dialog.Result;
            if (result.Canceled)
                return;
            // A separate context is built from the stored options and disposed right after the
            // delete.
            await using (BrabeTiaContext coreContext = new BrabeTiaContext(_dbOptions))
            {
                // The Z.EntityFramework.Plus batch Delete runs straight against the database
                // without loading entities, and removes every row with this CopyWritingKey, not
                // just the row clicked.
                coreContext.CopyWriting.Where(e => e.CopyWritingKey == data.CopyWritingKey).Delete();
                coreContext.SaveChanges();
            }

            // Reloading refetches the current page so the deleted row disappears.
            await table.ReloadServerData();
        }
    }
}
