/*
 * Renders an admin page that lists the current culture's activities in a server-paged, sortable
 * table, with a search bar, an add button, and a view and delete action on each row. Route
 * parameters carry the page, sort direction and sort label into the component, and OnInitialized
 * seeds the shared searchBar from the search parameters. The table calls ServerReload for every
 * page; ServerReload filters by searchBar and keeps the sort state in step between the route
 * parameters and the table's TableState. StartSearch and Delete both change data or criteria and
 * then ask the captured table to reload. The view link puts the current page and sort into the
 * detail URL.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.SignUp;
using BrabeTia.Models.ViewModel;
using BrabeTia.Shares.Shared;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;

using MudBlazor;

using System.Globalization;

using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Activity
{
    /// <summary>
    /// Only users in the Admin role reach the page; the four routes let trailing segments be left
    /// out, so /activitysetting/2/1/ActivityName fills CurrentPage, SoryType and SortLabel, while
    /// /activitysetting fills none.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/activitysetting")]
    [Route("/activitysetting/{CurrentPage:int}")]
    [Route("/activitysetting/{CurrentPage:int}/{SoryType:int}")]
    [Route("/activitysetting/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public class Activitys : BaseComponent
    {
        /// <summary>
        /// Set by the reference capture at the end of BuildRenderTree, so it stays null until the
        /// first render; Delete and StartSearch both call into it.
        /// </summary>
        private MudTable<Models.SignUp.Activity> table;

        /// <summary>
        /// Starts empty so PageHeader never gets null, and is replaced in OnInitialized.
        /// </summary>
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        /// <summary>
        /// Filled from the route at first, then overwritten by each ServerReload with the page the
        /// table is actually showing.
        /// </summary>
        [Parameter]
        public int CurrentPage { get; set; }

        /// <summary>
        /// Holds a SortDirection cast to int; it lets ServerReload restore the direction when the
        /// table arrives with no sort label of its own.
        /// </summary>
        [Parameter]
        public int SoryType { get; set; }

        /// <summary>
        /// Defaults to empty, so an unsorted table skips both sort branches in ServerReload and the
        /// view link ends in an empty segment.
        /// </summary>
        [Parameter]
        public string SortLabel { get; set; } = "";

        /// <summary>
        /// Read only in OnInitialized to seed the search bar; later searches arrive through
        /// StartSearch instead.
        /// </summary>
        [Parameter]
        public string searchString { get; set; }

        /// <summary>
        /// The value "@" in this or eDate means no date, as OnInitialized checks.
        /// </summary>
        [Parameter]
        public string sDate { get; set; }

        [Parameter]
        public string eDate { get; set; }

        /// <summary>
        /// The render tree is built by hand, so each sequence number must stay unique and fixed for
        /// its position, because Blazor's diff matches elements between renders by these numbers.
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
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(7);
                container.AddAttribute(8, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(9);
                    card.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<SearchBar>(11);
                        content.AddAttribute(12, "ViewSearchBar", searchBar);
                        // Submitting the search bar passes its new criteria to StartSearch, which
                        // reloads the table.
                        content.AddAttribute(13, "DoSearch", EventCallback.Factory.Create<ViewSearchBar>(this, StartSearch));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
                container.AddMarkupContent(14, "\n    <br>\n    ");

                container.OpenComponent<RouteTable<Models.SignUp.Activity>>(15);
                container.AddAttribute(16, "CurrentPage", CurrentPage);
                // The table pulls every page through ServerReload instead of holding all rows
                // itself.
                container.AddAttribute(17, "ServerData", new Func<TableState, CancellationToken, Task<TableData<Models.SignUp.Activity>>>(ServerReload));
                container.AddAttribute(18, "Dense", false);
                container.AddAttribute(19, "Hover", true);
                container.AddAttribute(20, "RowsPerPage", _settingService.GetSetting().RowsPerPage);
                container.AddAttribute(21, "ToolBarContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudIconButton>(22);
                    toolbar.AddAttribute(23, "Icon", Icons.Material.Outlined.Add);
                    toolbar.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                    toolbar.CloseComponent();
                }));
                container.AddAttribute(25, "ColGroup", (RenderFragment)(cols =>
                {
                    // There are five col elements to match the five header cells; the last one
                    // takes the remaining width.
                    cols.AddMarkupContent(26, "<col style=\"width: 10%\">\n            <col style=\"width: 60%\">\n            <col style=\"width: 10%\">\n            <col style=\"width: 10%\">\n            <col>");
                }));
                container.AddAttribute(27, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(28);
                    header.AddAttribute(29, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(30, "課程代碼")));
                    header.CloseComponent();
                    header.AddMarkupContent(31, "\n            ");

                    header.OpenComponent<MudTh>(32);
                    header.AddAttribute(33, "ChildContent", (RenderFragment)(th =>
                    {
                        // When this label is clicked, the string reaches ServerReload as
                        // state.SortLabel and is kept in SortLabel for the view link.
                        th.OpenComponent<MudTableSortLabel<Models.SignUp.Activity>>(34);
                        th.AddAttribute(35, "SortLabel", "ActivityName");
                        th.AddAttribute(36, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(37, "項目名稱")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                    header.AddMarkupContent(38, "\n            ");

                    header.OpenComponent<MudTh>(39);
                    header.AddAttribute(40, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<Models.SignUp.Activity>>(41);
                        th.AddAttribute(42, "SortLabel", "CreatedTime");
                        th.AddAttribute(43, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(44, "建立時間")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                    header.AddMarkupContent(45, "\n            ");

                    header.OpenComponent<MudTh>(46);
                    header.AddAttribute(47, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<Models.SignUp.Activity>>(48);
                        th.AddAttribute(49, "SortLabel", "LastUpdateTime");
                        th.AddAttribute(50, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(51, "最後更新")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                    header.AddMarkupContent(52, "\n            ");

                    header.OpenComponent<MudTh>(53);
                    header.AddAttribute(54, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(55, "動作")));
                    header.CloseComponent();
                }));
                container.AddAttribute(56, "RowTemplate", (RenderFragment<Models.SignUp.Activity>)(item => row =>
                {
                    row.OpenComponent<MudTd>(57);
                    row.AddAttribute(58, "DataLabel", "課程代碼");
                    row.AddAttribute(59, "ChildContent", (RenderFragment)(td => td.AddContent(60, item.ActivityNo)));
                    row.CloseComponent();
                    row.AddMarkupContent(61, "\n            ");

                    row.OpenComponent<MudTd>(62);
                    row.AddAttribute(63, "DataLabel", "項目名稱");
                    row.AddAttribute(64, "ChildContent", (RenderFragment)(td => td.AddContent(65, item.ActivityName)));
                    row.CloseComponent();
                    row.AddMarkupContent(66, "\n            ");

                    row.OpenComponent<MudTd>(67);
                    row.AddAttribute(68, "DataLabel", "建立時間");
                    // A row without a creation time shows a blank cell, like LastUpdateTime below.
                    row.AddAttribute(69, "ChildContent", (RenderFragment)(td => td.AddContent(70, item.CreatedTime.HasValue ? item.CreatedTime.Value.ToString("yyyy/MM/dd") : "")));
                    row.CloseComponent();
                    row.AddMarkupContent(71, "\n            ");

                    row.OpenComponent<MudTd>(72);
                    row.AddAttribute(73, "DataLabel", "最後更新");
                    row.AddAttribute(74, "ChildContent", (RenderFragment)(td => td.AddContent(75, item.LastUpdateTime.HasValue ? item.LastUpdateTime.Value.ToString("yyyy/MM/dd") : "")));
                    row.CloseComponent();
                    row.AddMarkupContent(76, "\n            ");

                    row.OpenComponent<MudTd>(77);
                    row.AddAttribute(78, "DataLabel", "操作");
                    row.AddAttribute(79, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudButton>(80);
                        td.AddAttribute(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // The detail route receives the ActivityId together with the current
                            // page and sort; an empty SortLabel leaves a trailing slash.
                            _navigation.NavigateTo($"/activitysetting/data/{item.ActivityId}/{CurrentPage}/{SoryType}/{SortLabel}", false, false);
                        }));
                        td.AddAttribute(82, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(83, "檢視")));
                        td.CloseComponent();
                        td.AddMarkupContent(84, "\n                ");

                        td.OpenComponent<MudTooltip>(85);
                        td.AddAttribute(86, "Text", "Delete");
                        td.AddAttribute(87, "ChildContent", (RenderFragment)(tip =>
                        {
                            tip.OpenComponent<MudIconButton>(88);
                            tip.AddAttribute(89, "Icon", Icons.Material.Filled.Delete);
                            tip.AddAttribute(90, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item)));
                            tip.CloseComponent();
                        }));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                container.AddAttribute(91, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(92);
                    pager.AddAttribute(93, "PageSizeOptions", _optionsService.GetPageCount());
                    pager.CloseComponent();
                }));
                // Keeps the MudTable instance so code outside rendering can trigger
                // ReloadServerData.
                container.AddComponentReferenceCapture(94, reference => table = (MudTable<Models.SignUp.Activity>)reference);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the query for one table page: restrict to the current culture, sync the sort
        /// state, apply the search filters, then hand everything to ToMudTableData.
        /// </summary>
        private async Task<TableData<Models.SignUp.Activity>> ServerReload(TableState state, CancellationToken token)
        {
            // AsNoTracking fits a read-only listing; only rows whose LCID equals the current UI
            // culture's are listed.
            var data = _context.Activity.Where(a => a.LCID == CultureInfo.CurrentCulture.LCID).AsNoTracking().AsQueryable();
            // The page shown goes back into CurrentPage, so the view link carries it.
            CurrentPage = state.Page;

            // When the user clicks a sort label, the state's label wins and is stored. On a first
            // load from /activitysetting/0/1/ActivityName the state is empty, so it gets
            // ActivityName and (SortDirection)1 from the route.
            if (!string.IsNullOrEmpty(state.SortLabel))
            {
                SortLabel = state.SortLabel;
                SoryType = (int)state.SortDirection;
            }
            else if (!string.IsNullOrEmpty(SortLabel))
            {
                state.SortLabel = SortLabel;
                state.SortDirection = (SortDirection)SoryType;
            }

            // Matches only rows created on that exact calendar day, with the time part ignored;
            // rows without a CreatedTime are dropped.
            if (searchBar.sDate != null)
            {
                data = data.Where(e => e.CreatedTime.HasValue && e.CreatedTime.Value.Date == searchBar.sDate.Value.Date);
            }

            if (searchBar.eDate != null)
            {
                // eDate works the same way, but on LastUpdateTime, matching a single day rather
                // than marking the end of a range.
                data = data.Where(e => e.LastUpdateTime.HasValue && e.LastUpdateTime.Value.Date == searchBar.eDate.Value.Date) ;
            }

            if (!string.IsNullOrEmpty(searchBar.KeyWord))
            {
                // Runs as a substring match in the query; the database collation decides whether
                // case matters.
                data = data.Where(e => e.ActivityName.Contains(searchBar.KeyWord));
            }

            await Task.Run(() => { });

            // Passes the filtered query and the table state together, so sorting and paging use
            // the state settled above.
            return data.ToMudTableData(state);
        }

        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(83);
            if (!string.IsNullOrEmpty(searchString))
            {
                searchBar.KeyWord = searchString;
            }
            // DateTime.Parse uses the current culture and throws on text it cannot read, so a
            // malformed date in the route makes initialization fail.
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

        private async Task Add()
        {
            // A new Guid gives the detail page an id that matches no existing activity.
            await Task.Run(() => { _navigation.NavigateTo(@$"/activitysetting/data/{Guid.NewGuid().ToString()}", false, false); });
        }

        protected async Task Delete(Models.SignUp.Activity data)
        {
            // Nothing is deleted until the confirmation dialog closes without being cancelled.
            var dialog = _dialogService.Show<DeleteConfirmDialog>();

            var result = await dialog.Result;
            if (result!.Canceled)
            {
                return;
            }

            // A separate context built from _dbOptions runs the delete and is disposed right
            // after.
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                // Delete from Z.EntityFramework.Plus runs a set-based delete in the database
                // without loading entities. The filter has no LCID check, so every row with this
                // ActivityKey is removed, whatever its culture.
                context.Activity.Where(e => e.ActivityKey == data.ActivityKey).Delete();
                context.SaveChanges();
            }

            // Reloads the table so the removed row disappears and the paging counts are rebuilt.
            await table.ReloadServerData();
        }

        protected void StartSearch(ViewSearchBar data)
        {
            // searchBar must be replaced before the reload, because ServerReload reads its filters
            // from this field.
            searchBar = data;
            table.ReloadServerData();
        }
    }
}
