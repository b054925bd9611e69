/*
 * Admin-only Blazor page that lists City rows in a MudBlazor table paged on the server, with
 * search, sort, add, view and delete. The route parameters CurrentPage, SoryType and SortLabel
 * carry the page and sort state. ServerReload copies the table's state into them, or copies them
 * back into the table's state when the table has none, so a detail link can carry the position.
 * The search box and Delete both reload through the table reference captured during rendering.
 * Delete asks for confirmation, then removes City and Zone rows that share the chosen CityKey.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Core;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Cities
{
    /// <summary>
    /// The four routes make page, sort type and sort label optional, so "/cities/", "/cities/2" and
    /// "/cities/2/2/SortBy" all reach this page; an omitted segment leaves its parameter at its
    /// default.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/cities/")]
    [Route("/cities/{CurrentPage:int}")]
    [Route("/cities/{CurrentPage:int}/{SoryType:int}")]
    [Route("/cities/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public class Cities : BaseComponent
    {
        [Parameter]
        public int CurrentPage { get; set; }

        [Parameter]
        public int SoryType { get; set; }

        [Parameter]
        public string SortLabel { get; set; } = "";

        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree; OnSearch and Delete call
        /// ReloadServerData on it, which needs the table to have rendered once.
        /// </summary>
        private MudTable<City> table;

        /// <summary>
        /// Null or empty means no name filter in ServerReload; OnSearch is the only writer.
        /// </summary>
        private string searchString;

        /// <summary>
        /// Hand-written render tree: sequence numbers are fixed literals, unique within each
        /// builder, so Blazor's diff can match frames across renders; computing them at runtime
        /// would break that matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n\n");
            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<RouteTable<City>>(7);
                containerBuilder.AddAttribute(8, "CurrentPage", CurrentPage);
                // Every page change, sort click or ReloadServerData call goes through this
                // delegate; the cancellation token is dropped and ServerReload only receives the
                // state.
                containerBuilder.AddAttribute(9, "ServerData", new Func<TableState, CancellationToken, Task<TableData<City>>>((state, token) => ServerReload(state)));
                containerBuilder.AddAttribute(10, "Dense", false);
                containerBuilder.AddAttribute(11, "Hover", true);
                containerBuilder.AddAttribute(12, "ToolBarContent", (RenderFragment)(toolBuilder =>
                {
                    toolBuilder.OpenComponent<MudIconButton>(13);
                    toolBuilder.AddAttribute(14, "Icon", Icons.Material.Outlined.Add);
                    toolBuilder.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                    toolBuilder.CloseComponent();
                    toolBuilder.AddMarkupContent(16, "\n            ");
                    toolBuilder.OpenComponent<MudSpacer>(17);
                    toolBuilder.CloseComponent();
                    toolBuilder.AddMarkupContent(18, "\n            ");
                    toolBuilder.OpenComponent<MudTextField<string>>(19);
                    // Each committed value replaces the filter and forces a server reload.
                    toolBuilder.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, s => OnSearch(s)));
                    toolBuilder.AddAttribute(21, "Placeholder", "Search");
                    toolBuilder.AddAttribute(22, "Adornment", Adornment.Start);
                    toolBuilder.AddAttribute(23, "AdornmentIcon", Icons.Material.Filled.Search);
                    toolBuilder.AddAttribute(24, "IconSize", Size.Medium);
                    toolBuilder.AddAttribute(25, "Class", "mt-0");
                    toolBuilder.CloseComponent();
                }));
                containerBuilder.AddAttribute(26, "ColGroup", (RenderFragment)(colBuilder =>
                {
                    // One col per header column, four in all: the first takes 40% of the width and
                    // the other three share the rest.
                    colBuilder.AddMarkupContent(27, "<col style=\"width: 40%\">\n            <col>\n            <col>\n            <col>");
                }));
                containerBuilder.AddAttribute(28, "HeaderContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<MudTh>(29);
                    headerBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(thBuilder =>
                    {
                        thBuilder.AddMarkupContent(31, "分類名稱");
                    }));
                    headerBuilder.CloseComponent();
                    headerBuilder.AddMarkupContent(32, "\n            ");
                    headerBuilder.OpenComponent<MudTh>(33);
                    headerBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(thBuilder =>
                    {
                        thBuilder.OpenComponent<MudTableSortLabel<City>>(35);
                        // This string is what arrives in state.SortLabel when the user sorts, and
                        // ServerReload stores it in the SortLabel route parameter.
                        thBuilder.AddAttribute(36, "SortLabel", "SortBy");
                        thBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.AddMarkupContent(38, "排序");
                        }));
                        thBuilder.CloseComponent();
                    }));
                    headerBuilder.CloseComponent();
                    headerBuilder.AddMarkupContent(39, "\n            ");
                    headerBuilder.OpenComponent<MudTh>(40);
                    headerBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(thBuilder =>
                    {
                        thBuilder.AddMarkupContent(42, "是否離島");
                    }));
                    headerBuilder.CloseComponent();
                    headerBuilder.AddMarkupContent(43, "\n            ");
                    headerBuilder.OpenComponent<MudTh>(44);
                    headerBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(thBuilder =>
                    {
                        thBuilder.AddMarkupContent(46, "動作");
                    }));
                    headerBuilder.CloseComponent();
                }));
                // Rendered once per City in the page returned by ServerReload.
                containerBuilder.AddAttribute(47, "RowTemplate", (RenderFragment<City>)(city => rowBuilder =>
                {
                    rowBuilder.OpenComponent<MudTd>(48);
                    rowBuilder.AddAttribute(49, "DataLabel", "分類名稱");
                    rowBuilder.AddAttribute(50, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        tdBuilder.AddContent(51, city.CityName);
                    }));
                    rowBuilder.CloseComponent();
                    rowBuilder.AddMarkupContent(52, "\n            ");
                    rowBuilder.OpenComponent<MudTd>(53);
                    rowBuilder.AddAttribute(54, "DataLabel", "排序");
                    rowBuilder.AddAttribute(55, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        tdBuilder.AddContent(56, city.SortBy);
                    }));
                    rowBuilder.CloseComponent();
                    rowBuilder.AddMarkupContent(57, "\n            ");
                    rowBuilder.OpenComponent<MudTd>(58);
                    rowBuilder.AddAttribute(59, "DataLabel", "是否離島");
                    rowBuilder.AddAttribute(60, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        // The boolean is shown as one of two fixed labels rather than true or
                        // false.
                        tdBuilder.AddContent(61, city.IsOutlying ? "是" : "否");
                    }));
                    rowBuilder.CloseComponent();
                    rowBuilder.AddMarkupContent(62, "\n            ");
                    rowBuilder.OpenComponent<MudTd>(63);
                    rowBuilder.AddAttribute(64, "DataLabel", "操作");
                    rowBuilder.AddAttribute(65, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        tdBuilder.OpenComponent<MudButton>(66);
                        tdBuilder.AddAttribute(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // Passes the current page and sort values so the detail route can
                            // return to the same view; with an empty SortLabel the URL ends in a
                            // slash, for example "/cities/data/{id}/2/0/".
                            _navigation.NavigateTo($"/cities/data/{city.CityId}/{CurrentPage}/{SoryType}/{SortLabel}");
                        }));
                        tdBuilder.AddAttribute(68, "ChildContent", (RenderFragment)(buttonBuilder =>
                        {
                            buttonBuilder.AddMarkupContent(69, "檢視");
                        }));
                        tdBuilder.CloseComponent();
                        tdBuilder.AddMarkupContent(70, "\n                ");
                        tdBuilder.OpenComponent<MudTooltip>(71);
                        tdBuilder.AddAttribute(72, "Text", "Delete");
                        tdBuilder.AddAttribute(73, "ChildContent", (RenderFragment)(tipBuilder =>
                        {
                            tipBuilder.OpenComponent<MudIconButton>(74);
                            tipBuilder.AddAttribute(75, "Icon", Icons.Material.Filled.Delete);
                            tipBuilder.AddAttribute(76, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(city)));
                            tipBuilder.CloseComponent();
                        }));
                        tdBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                containerBuilder.AddAttribute(77, "PagerContent", (RenderFragment)(pagerBuilder =>
                {
                    pagerBuilder.OpenComponent<MudTablePager>(78);
                    // Page size choices come from the options service rather than a fixed list.
                    pagerBuilder.AddAttribute(79, "PageSizeOptions", _optionsService.GetPageCount());
                    pagerBuilder.CloseComponent();
                }));
                // Captures the RouteTable instance as MudTable<City>, so RouteTable must derive
                // from MudTable<City> or the cast throws.
                containerBuilder.AddComponentReferenceCapture(80, reference => table = (MudTable<City>)reference);
                containerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the query for one table request and syncs sort and page state between the table
        /// and the route parameters.
        /// </summary>
        private async Task<TableData<City>> ServerReload(TableState state)
        {
            // Base ordering is SortBy ascending; how the state's sort label and direction change
            // it is decided inside ToMudTableDataAsync.
            IQueryable<City> data = _context.City
                .OrderBy(a => a.SortBy)
                .AsQueryable();
            // Keeps CurrentPage matching the page being loaded, so view links built in the row
            // template point back to it.
            CurrentPage = state.Page;

            // Two-way sync: a sort chosen in the table (label "SortBy", direction Descending) is
            // saved to SortLabel and SoryType; when the table has no sort yet but the route
            // supplied one, for example "/cities/2/2/SortBy", the route values are written into
            // the state instead.
            if (!string.IsNullOrEmpty(state.SortLabel))
            {
                SortLabel = state.SortLabel;
                // The enum is stored as its integer value, and the cast in the else branch turns
                // it back.
                SoryType = (int)state.SortDirection;
            }
            else if (!string.IsNullOrEmpty(SortLabel))
            {
                state.SortLabel = SortLabel;
                state.SortDirection = (SortDirection)SoryType;
            }
            if (!string.IsNullOrEmpty(searchString))
            {
                // Substring match on CityName, added after the ordering so that ordering is kept.
                data = data.Where(e => e.CityName.Contains(searchString));
            }

            await Task.Run(() => { });

            // Turns the filtered query and the table state into the page of rows and total count
            // that the table displays.
            return await data.ToMudTableDataAsync(state);
        }
        protected override void OnInitialized()
        {

            // The breadcrumb list handed to PageHeader in BuildRenderTree.
            items = _commonService.GetBreadcrumbItem(99);

            base.OnInitialized();
        }

        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        /// <summary>
        /// Navigates to the data page with a freshly generated id and no page or sort segments.
        /// </summary>
        private async Task Add()
        {
            await Task.Run(() =>
            {
                var newGuid = Guid.NewGuid();
                _navigation.NavigateTo($"/cities/data/{newGuid}");
            });
        }
        private void OnSearch(string text)
        {
            searchString = text;
            table.ReloadServerData();
        }

        protected async Task Delete(City data)
        {
            // Waits for the confirmation dialog; a cancelled result returns before any database
            // work.
            var result = await _dialogService.Show<DeleteConfirmDialog>().Result;

            if (result.Canceled)
            {
                return;
            }
            // Uses its own context built from _dbOptions, separate from _context, and disposes it
            // when the block ends.
            using (var db = new BrabeTiaContext(_dbOptions))
            {
                // Z.EntityFramework.Plus Delete runs as a batch delete in the database without
                // loading entities, removing every City row with this CityKey, not just the row
                // clicked.
                db.City.Where(e => e.CityKey == data.CityKey)
                    .Delete();

                // Zone rows linked by the same CityKey are removed in a second batch statement.
                db.Zone.Where(e => e.CityKey == data.CityKey)
                    .Delete();

                db.SaveChanges();
            }
            // Reloads through ServerReload so the removed row disappears and the pager's total
            // updates.
            await table.ReloadServerData();
        }
    }
}
