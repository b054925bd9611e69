/*
 * An admin-only page lists sign-up records in a server-paged MudBlazor table, with keyword and
 * date filters, sorting, delete and export. Route parameters set the starting page, sort and
 * filter, and OnInitialized copies the filter values into searchBar before the table first asks
 * for data. ServerReload rebuilds the filtered query from searchBar on every table reload, keeps
 * the full filtered list in SignUpList, and returns one sorted page. StartSearch and Delete both
 * end in a reload, and Export sends the keys from the latest list.
 */
using BrabeTia.Context;
using BrabeTia.Models.SignUp;
using BrabeTia.Models.ViewModel;
using BrabeTia.Shares.Shared;
using BrabeTia.Shares.StaticFunction;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using System.Linq.Expressions;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Activity
{
    [Route("/signup")]
    [Route("/signup/{CurrentPage:int}")]
    [Route("/signup/{CurrentPage:int}/{SoryType:int}")]
    [Route("/signup/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]

    public partial class SignUp : BaseComponent
    {
        [Parameter]
        public string SortLabel { get; set; } = "";

        [Parameter]
        public int CurrentPage { get; set; }

        [Parameter]
        public int SoryType { get; set; }

        [Parameter]
        public string searchString { get; set; }

        [Parameter]
        public string sDate { get; set; }

        [Parameter]
        public string eDate { get; set; }

        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        protected List<BrabeTia.Models.SignUp.SignUp> SignUpList = new List<BrabeTia.Models.SignUp.SignUp>();

        private MudTable<BrabeTia.Models.SignUp.SignUp> table;

        /// <summary>
        /// The table calls this on each load. state.Page is zero-based, so page 2 with a page size
        /// of 10 skips 20 rows.
        /// </summary>
        private async Task<TableData<BrabeTia.Models.SignUp.SignUp>> ServerReload(TableState state, CancellationToken token)
        {
            IQueryable<BrabeTia.Models.SignUp.SignUp> Signup = null;

            Signup = _signUpService.GetSignUpQuery(searchBar);
            // The page shown goes back into CurrentPage, so the view link carries it.
            CurrentPage = state.Page;

            // This loads every row that matches the filter, not only the shown page, so Export can
            // cover the whole result.
            SignUpList = await Signup.ToListAsync();

            // A sort chosen in the table wins over the one from the route (0 ascending, 1 descending).
            if (!string.IsNullOrEmpty(state.SortLabel))
            {
                SortLabel = state.SortLabel;
                SoryType = state.SortDirection == SortDirection.Descending ? 1 : 0;
            }

            // Total, sort and page all run on the same filtered query, so the count and the shown
            // rows follow one keyword and date range. SortLabel comes from the sort headers, else
            // from the route; SoryType 0 sorts ascending and any other value sorts descending.
            return new TableData<BrabeTia.Models.SignUp.SignUp>() { TotalItems = Signup.CountAsync().Result, Items = Signup.OrderBy(SortLabel + ((SoryType == 0) ? "" : " descending")).StaticSkip((state.Page) * state.PageSize).StaticTake(state.PageSize).Select(e => { return e; }) };
        }

        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(83);

            if (!string.IsNullOrEmpty(searchString))
            {
                searchBar.KeyWord = searchString;
            }

            // "@" is handled the same as an empty value. Any other non-empty text must parse as a
            // date, or DateTime.Parse throws.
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
            await Task.Run(() =>
            {
                // This opens the data page with a freshly generated Guid in the path.
                _navigation.NavigateTo("/signup/data/" + Guid.NewGuid().ToString(), forceLoad: false, replace: false);
            });
        }

        protected async Task Delete(BrabeTia.Models.SignUp.SignUp data)
        {
            var dialog = _dialogService.Show<DeleteConfirmDialog>();

            var confirmed = await dialog.Result;

            // Cancelling the dialog leaves the data and the table untouched.
            if (confirmed.Canceled) { return; }

            // Sign-up rows and detail rows with the same key are removed as two batch deletes, and
            // the table reloads afterwards to show the result.
            using (var dbContext = new BrabeTiaContext(_dbOptions))
            {
                dbContext.SignUp.Where(e => e.SignUpKey == data.SignUpKey).Delete();

                dbContext.SignUpDetail.Where(e => e.SignUpKey == data.SignUpKey).Delete();

                dbContext.SaveChanges();
            }

            await table.ReloadServerData();
        }

        protected void StartSearch(ViewSearchBar data)
        {
            searchBar = data;

            // The reload reruns ServerReload, which builds its query from the new searchBar.
            table.ReloadServerData();
        }

        protected async Task Export()
        {
            // The keys come from SignUpList as of the last reload, so the file holds every
            // filtered row and not just the visible page. The browser-side saveAsFile function
            // receives the file name and data.
            var export = _signUpService.GetSignUpExport(SignUpList.Select(e => { return e.SignUpKey; }).ToList());
            await _jSRuntime.InvokeVoidAsync("saveAsFile", export.FileName, export.FileData);
        }
    }
}
