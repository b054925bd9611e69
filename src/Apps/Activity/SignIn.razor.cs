/*
 * An admin-only Blazor page that lists activity settings in a server-paged, sortable MudBlazor
 * table, with a search bar above it and two navigation buttons on each row. The layout is built by
 * hand in BuildRenderTree, and the table asks ServerReload for each page of rows. ServerReload
 * filters the ActivitySetting set using the current searchBar values. It also keeps the route
 * parameters and the table's sort state in step, so the row buttons can carry page and sort into
 * the pages they open. OnInitialized seeds searchBar from query-style parameters, and StartSearch
 * swaps in new search values and reloads the table.
 */
using BrabeTia.Exts;
using BrabeTia.Models.SignUp;
using BrabeTia.Models.ViewModel;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace BrabeTia.Admin.Apps.Activity
{
    /// <summary>
    /// The optional route segments let the list be reopened on a given page with a given sort, for
    /// example "/signin/2/1/CreatedTime".
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/signin")]
    [Route("/signin/{CurrentPage:int}")]
    [Route("/signin/{CurrentPage:int}/{SoryType:int}")]
    [Route("/signin/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public class SignIn : BaseComponent
    {
        /// <summary>
        /// Column key used for sorting; empty means the route gave no sort.
        /// </summary>
        [Parameter]
        public string SortLabel { get; set; } = "";
        [Parameter]
        public int CurrentPage { get; set; }
        /// <summary>
        /// Stored as an int and cast to MudBlazor's SortDirection in ServerReload, so 1 means
        /// ascending and 2 means descending.
        /// </summary>
        [Parameter]
        public int SoryType { get; set; }
        /// <summary>
        /// This and the two date parameters below are only read once, in OnInitialized, to fill
        /// searchBar.
        /// </summary>
        [Parameter]
        public string? searchString { get; set; }
        [Parameter]
        public string? sDate { get; set; }
        [Parameter]
        public string? eDate { get; set; }

        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// Filled by the reference capture in the render tree, so it stays null until the table has
        /// rendered once; StartSearch depends on it.
        /// </summary>
        private MudTable<ActivitySetting> table;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(4, "Class", "mt-4");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(6);
                container.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(8);
                    card.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<SearchBar>(10);
                        content.AddAttribute(11, "ViewSearchBar", searchBar);
                        // The search bar hands back a whole ViewSearchBar, which StartSearch
                        // adopts before reloading.
                        content.AddAttribute(12, "DoSearch", EventCallback.Factory.Create<ViewSearchBar>(this, StartSearch));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
                container.AddMarkupContent(13, "\n    <br>\n    ");

                // The table does its own paging and sorting by calling ServerReload, and it
                // receives CurrentPage from the route.
                container.OpenComponent<RouteTable<ActivitySetting>>(14);
                container.AddAttribute(15, "CurrentPage", CurrentPage);
                container.AddAttribute(16, "ServerData", new Func<TableState, CancellationToken, Task<TableData<ActivitySetting>>>(ServerReload));
                container.AddAttribute(17, "Dense", false);
                container.AddAttribute(18, "Hover", true);
                container.AddAttribute(19, "ToolBarContent", (RenderFragment)(toolBar => { }));
                container.AddAttribute(20, "ColGroup", (RenderFragment)(colGroup =>
                {
                    // Five columns to match the five headers; the name and period columns take a
                    // fixed 20% each.
                    colGroup.AddMarkupContent(21, "<col style=\"width: 20%\">\n            <col style=\"width: 20%\">\n            <col>\n            <col>\n            <col>");
                }));
                container.AddAttribute(22, "HeaderContent", (RenderFragment)(header =>
                {
                    // Only sequence and sequence+1 are used in this header builder, and the higher
                    // numbers go into nested fragments, so steps of five do not clash.
                    AddSortHeader(header, 23, "ActivitySettingName", "名稱");
                    // The period column sorts by the start date.
                    AddSortHeader(header, 28, "ActivitySDate", "活動起訖");
                    AddSortHeader(header, 33, "CreatedTime", "建立時間");
                    AddSortHeader(header, 38, "LastUpdateTime", "最後更新");
                    header.OpenComponent<MudTh>(43);
                    header.AddAttribute(44, "ChildContent", (RenderFragment)(th =>
                    {
                        th.AddMarkupContent(45, "動作");
                    }));
                    header.CloseComponent();
                }));
                container.AddAttribute(46, "RowTemplate", (RenderFragment<ActivitySetting>)(context => row =>
                {
                    row.OpenComponent<MudTd>(47);
                    row.AddAttribute(48, "DataLabel", "名稱");
                    row.AddAttribute(49, "ChildContent", (RenderFragment)(td =>
                    {
                        td.AddContent(50, context.ActivitySettingName);
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(51);
                    row.AddAttribute(52, "DataLabel", "起訖");
                    row.AddAttribute(53, "ChildContent", (RenderFragment)(td =>
                    {
                        // A missing start or end date leaves its side of the "~" blank, so an
                        // undated activity shows " ~ ".
                        td.AddContent(54, context.ActivitySDate.HasValue ? context.ActivitySDate.Value.ToString("yyyy/MM/dd") : "");
                        td.AddContent(55, " ~ ");
                        td.AddContent(56, context.ActivityEDate.HasValue ? context.ActivityEDate.Value.ToString("yyyy/MM/dd") : "");
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(57);
                    row.AddAttribute(58, "DataLabel", "建立時間");
                    row.AddAttribute(59, "ChildContent", (RenderFragment)(td =>
                    {
                        // A row with no creation time shows a blank cell.
                        td.AddContent(60, context.CreatedTime.HasValue ? context.CreatedTime.Value.ToString("yyyy/MM/dd") : "");
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(61);
                    row.AddAttribute(62, "DataLabel", "最後更新");
                    row.AddAttribute(63, "ChildContent", (RenderFragment)(td =>
                    {
                        td.AddContent(64, context.LastUpdateTime.HasValue ? context.LastUpdateTime.Value.ToString("yyyy/MM/dd") : "");
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(65);
                    row.AddAttribute(66, "DataLabel", "操作");
                    row.AddAttribute(67, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudButton>(68);
                        td.AddAttribute(69, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // The link carries the activity id followed by the list's page and
                            // sort, for example "/signin/sign/7/2/1/CreatedTime", so that page can
                            // route back to this view.
                            _navigation.NavigateTo("/signin/sign/" + context.ActivitySettingId + "/" + CurrentPage + "/" + SoryType + "/" + SortLabel);
                        }));
                        td.AddAttribute(70, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(71, "開始簽到");
                        }));
                        td.CloseComponent();
                        td.AddMarkupContent(72, "              \n                ");
                        td.OpenComponent<MudButton>(73);
                        td.AddAttribute(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // Same pattern as the sign-in button, but it leads to the records page
                            // for this activity.
                            _navigation.NavigateTo("/signin/data/" + context.ActivitySettingId + "/" + CurrentPage + "/" + SoryType + "/" + SortLabel);
                        }));
                        td.AddAttribute(75, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(76, "簽到紀錄");
                        }));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                container.AddAttribute(77, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(78);
                    // The page-size choices come from the shared options service.
                    pager.AddAttribute(79, "PageSizeOptions", _optionsService.GetPageCount());
                    pager.CloseComponent();
                }));
                container.AddComponentReferenceCapture(80, reference => table = (MudTable<ActivitySetting>)reference);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders a header cell whose label sorts by sortLabel. The same string comes back in
        /// TableState.SortLabel and is written into the route-bound SortLabel.
        /// </summary>
        private static void AddSortHeader(RenderTreeBuilder builder, int sequence, string sortLabel, string title)
        {
            builder.OpenComponent<MudTh>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<ActivitySetting>>(sequence + 2);
                th.AddAttribute(sequence + 3, "SortLabel", sortLabel);
                th.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddMarkupContent(sequence + 5, title);
                }));
                th.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the query for one table page. The search filters narrow the query, and
        /// ToMudTableData applies the state's paging and sort to it.
        /// </summary>
        private async Task<TableData<ActivitySetting>> ServerReload(TableState state, CancellationToken token)
        {
            var data = _context.ActivitySetting
                    .Select(a => a)
                    .AsQueryable();
            // The page shown goes back into CurrentPage, so the row buttons' links carry it.
            CurrentPage = state.Page;

            // On the first load the table has no sort yet, so a sort from the route (for example
            // "CreatedTime" with SoryType 2) is pushed into the state. After that, whatever the
            // user picks in the table is copied back into the parameters.
            if (string.IsNullOrEmpty(state.SortLabel))
            {
                if (!string.IsNullOrEmpty(SortLabel))
                {
                    state.SortLabel = SortLabel;
                    state.SortDirection = (SortDirection)SoryType;
                }
            }
            else
            {
                SortLabel = state.SortLabel;
                SoryType = (int)state.SortDirection;
            }

            // Each date is an exact-day match, not a range: sDate keeps rows created on that
            // calendar day, and eDate keeps rows last updated on that day. Rows with no timestamp
            // are dropped by the filter that uses it.
            if (searchBar.sDate.HasValue)
            {
                data = data.Where(e => e.CreatedTime.HasValue && e.CreatedTime.Value.Date == searchBar.sDate.Value.Date);
            }
            if (searchBar.eDate.HasValue)
            {
                data = data.Where(e => e.LastUpdateTime.HasValue && e.LastUpdateTime.Value.Date == searchBar.eDate.Value.Date);
            }
            // Keyword matching is a substring test on the name. An empty keyword adds no filter.
            if (!string.IsNullOrEmpty(searchBar.KeyWord))
            {
                data = data.Where(e => e.ActivitySettingName.Contains(searchBar.KeyWord));
            }

            await Task.Run(() =>
            {
            });


            // Paging and sorting are left to ToMudTableData, which receives the state after its
            // sort fields may have been set above.
            return data.ToMudTableData(state);
        }

        protected override void OnInitialized()
        {
            // Breadcrumbs are fetched by a fixed key from the common service and passed to
            // PageHeader.
            items = _commonService.GetBreadcrumbItem(83);
            if (!string.IsNullOrEmpty(searchString))
            {
                searchBar.KeyWord = searchString;
            }
            // "@" is treated like an empty value, meaning no date. Any other text must be
            // parseable by DateTime.Parse, which throws FormatException otherwise.
            if (!string.IsNullOrEmpty(sDate) && sDate != "@")
            {
                searchBar.sDate = DateTime.Parse(sDate);
            }
            if (!string.IsNullOrEmpty(eDate) && eDate != "@")
            {
                searchBar.eDate = DateTime.Parse(eDate);
            }

            base.OnInitialized();
        }

        /// <summary>
        /// Replaces searchBar outright, so every filter comes from the new object. The reload then
        /// calls ServerReload with the table's current state.
        /// </summary>
        protected void StartSearch(ViewSearchBar data)
        {
            searchBar = data;
            table.ReloadServerData();
        }
    }
}
