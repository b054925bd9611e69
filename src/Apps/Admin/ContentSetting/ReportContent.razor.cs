/*
 * Lists report content rows in a MudBlazor table that loads its data from the server, filtered by
 * name, and lets users add or delete rows. The table calls ServerReload for each load. OnSearch
 * stores the search text and asks the table to reload. Delete removes the row through a new
 * context and then reloads. Add navigates to a data route keyed by a new Guid.
 */
using BrabeTia.Shares.Shared;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using BrabeTia.Exts;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Microsoft.AspNetCore.Authorization;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Admin.ContentSetting
{
    [Layout(typeof(MainLayout))]
    [Route("/bk/contentsetting")]
    [Route("/contentsetting")]
    [Route("/contentsetting/activitys")]
    [Authorize(Roles = "Admin")]
    public partial class ReportContent
    {
        private MudTable<BrabeTia.Models.Core.ReportContent> table { get; set; }

        private async Task<TableData<BrabeTia.Models.Core.ReportContent>> ServerReload(TableState state, CancellationToken token)
        {
            var data = _context.ReportContent.AsNoTracking().Select(a => a).AsQueryable();
            // A null or empty search applies no filter, so all rows are listed.
            if (!string.IsNullOrEmpty(searchString))
            {
                data = data.Where(e => e.ReportContentName.Contains(searchString));
            }

            await Task.Run(() =>
            {
            });

            return await data.ToMudTableDataAsync(state);
        }

        protected override void OnInitialized()
        {
            items =  _commonService.GetBreadcrumbItem(52);
            base.OnInitialized();
        }

        private async Task Add()
        {
            await Task.Run(() =>
            {
                _navigation.NavigateTo($"/contentsetting/data/{Guid.NewGuid()}");
            });
        }
        private string searchString;
        private void OnSearch(string text)
        {
            // Set before the reload because ServerReload reads this field to build its filter.
            searchString = text;
            table.ReloadServerData();
        }


        List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        protected void Delete(BrabeTia.Models.Core.ReportContent data)
        {
            using (var db = new Context.BrabeTiaContext(_dbOptions))
            {
                // The batch Delete from Z.EntityFramework.Plus runs against the database directly,
                // without loading the entity first.
                db.ReportContent.Where(e => e.ReportContentKey == data.ReportContentKey).Delete();
                db.SaveChanges();
            }
            // Reloading makes the removed row disappear from the table.
            table.ReloadServerData();
        }
    }
}
