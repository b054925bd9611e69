/*
 * Shows an admin page with the check-in records of one activity session. It has a paged MudTable
 * of SignUpDetail rows with one column per check-in round, a link to export the records, and a
 * back button. OnInitialized loads the session into `data` by the route Id and fills `times` with
 * the round numbers. The render tree reads `times` to build matching col, header and cell entries,
 * so the list must be filled before the first render. The table pulls rows through ServerReload,
 * and a committed edit goes to SaveOne, which updates the row, reloads the table and recounts the
 * session's sign-ups.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Core;
using BrabeTia.Models.SignUp;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Z.EntityFramework.Plus;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrabeTia.Admin.Apps.Activity
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]

    [Route("/signin/data/{Id:guid}")]
    [Route("/signin/data/{Id:guid}/{CurrentPage:int}")]
    [Route("/signin/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
    [Route("/signin/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]

    public partial class SignInData : BaseComponent
    {
        #region 參數
        /// <summary>
        /// Route parameter matched against ActivitySetting.ActivitySettingId in OnInitialized;
        /// AddItem also uses it as the SignUpId to look up and to store on new rows.
        /// </summary>
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;
        /// <summary>
        /// CurrentPage, SoryType and SortLabel are read only by the back button, which puts them,
        /// in that order, into the /signin/... URL it navigates to.
        /// </summary>
        [Parameter]
        public int CurrentPage { get; set; }
        [Parameter]
        public int SoryType { get; set; }
        [Parameter]
        public string SortLabel { get; set; } = "";
        /// <summary>
        /// OnInitialized replaces this with the loaded session or with a fresh empty one, so it is
        /// never null; its ActivitySettingKey scopes the table query, ReCount and AddItem.
        /// </summary>
        protected ActivitySetting data { get; set; } = new ActivitySetting();

        /// <summary>
        /// Filled by the component reference capture in BuildRenderTree, so it is null until the
        /// first render; SaveOne, Delete and AddItem call ReloadServerData on it.
        /// </summary>
        protected MudTable<SignUpDetail> table;

        /// <summary>
        /// Bound both ways to the table's SelectedItem; SaveOne copies the edited values of this
        /// row to the database.
        /// </summary>
        protected SignUpDetail selectedData;
        /// <summary>
        /// Round numbers 1..SignTimes, for example [1, 2, 3] when SignTimes is 3, which gives three
        /// extra columns headed 第 1 次簽到 to 第 3 次簽到, with cells read from StrSignUpTime1 to
        /// StrSignUpTime3.
        /// </summary>
        protected List<int> times = new List<int>();

        #endregion
        private MudForm form;
        private string[] errors = new string[0];
        private bool success;

        /// <summary>
        /// Breadcrumbs loaded in OnInitialized and handed to PageHeader.
        /// </summary>
        List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        /// <summary>
        /// Sequence numbers are fixed per source position, as Blazor's diffing expects; each
        /// foreach reuses its own numbers on every iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<MudLink>(7);
                // The export link carries the session's ActivitySettingId as a query string and
                // opens in a new tab.
                containerBuilder.AddAttribute(8, "Href", "/AdminExport/SignInDataExport?ActivitySettingId=" + data.ActivitySettingId.ToString());
                containerBuilder.AddAttribute(9, "Target", "_blank");
                containerBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(linkBuilder =>
                {
                    linkBuilder.AddMarkupContent(11, "下載簽到記錄");
                }));
                containerBuilder.CloseComponent();

                containerBuilder.OpenComponent<MudTabs>(13);
                containerBuilder.AddAttribute(14, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, TabChange));
                containerBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(tabsBuilder =>
                {
                    tabsBuilder.OpenComponent<MudTabPanel>(16);
                    tabsBuilder.AddAttribute(17, "Text", "簽到紀錄");
                    tabsBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(panelBuilder =>
                    {
                        panelBuilder.OpenComponent<MudCard>(19);
                        panelBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(cardBuilder =>
                        {
                            cardBuilder.OpenComponent<MudCardContent>(21);
                            cardBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(contentBuilder =>
                            {
                                contentBuilder.OpenElement(23, "div");
                                contentBuilder.AddAttribute(24, "class", "row");
                                contentBuilder.OpenElement(25, "div");
                                contentBuilder.AddAttribute(26, "class", "col-12");

                                contentBuilder.OpenComponent<MudTable<SignUpDetail>>(27);
                                // MudTable calls ServerReload with its paging and sort state on
                                // the first render and again on every ReloadServerData.
                                contentBuilder.AddAttribute(28, "ServerData", new Func<TableState, CancellationToken, Task<TableData<SignUpDetail>>>(ServerReload));
                                contentBuilder.AddAttribute(29, "Dense", false);
                                contentBuilder.AddAttribute(30, "FixedHeader", true);
                                contentBuilder.AddAttribute(31, "Height", "400px");
                                // Committing an inline edit runs SaveOne, which reads the edited
                                // values from selectedData.
                                contentBuilder.AddAttribute(32, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveOne));
                                contentBuilder.AddAttribute(33, "SelectedItem", selectedData);
                                contentBuilder.AddAttribute(34, "SelectedItemChanged", EventCallback.Factory.Create<SignUpDetail>(this, value => selectedData = value));
                                contentBuilder.AddAttribute(35, "ColGroup", (RenderFragment)(colBuilder =>
                                {
                                    // The three fixed columns for name, phone and ID number take
                                    // 20% each; the col added for each round has no width, so the
                                    // rounds share what is left.
                                    colBuilder.AddMarkupContent(36, "<col style=\"width: 20%\">\n<col style=\"width: 20%\">\n<col style=\"width: 20%\">");
                                    foreach (int c in times)
                                    {
                                        colBuilder.AddMarkupContent(37, "<col>");
                                    }
                                }));
                                contentBuilder.AddAttribute(38, "HeaderContent", (RenderFragment)(headerBuilder =>
                                {
                                    headerBuilder.OpenComponent<MudTh>(39);
                                    headerBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(cell => cell.AddMarkupContent(41, "姓名")));
                                    headerBuilder.CloseComponent();
                                    headerBuilder.OpenComponent<MudTh>(43);
                                    headerBuilder.AddAttribute(44, "ChildContent", (RenderFragment)(cell => cell.AddMarkupContent(45, "電話")));
                                    headerBuilder.CloseComponent();
                                    headerBuilder.OpenComponent<MudTh>(47);
                                    headerBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(cell => cell.AddMarkupContent(49, "身分證字號")));
                                    headerBuilder.CloseComponent();
                                    // One header cell per round, in the same order as the col
                                    // entries and the row cells, so that columns line up.
                                    foreach (int item in times)
                                    {
                                        headerBuilder.OpenComponent<MudTh>(50);
                                        headerBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(cell =>
                                        {
                                            cell.AddMarkupContent(52, "第 ");
                                            cell.AddContent(53, item);
                                            cell.AddMarkupContent(54, " 次簽到");
                                        }));
                                        headerBuilder.CloseComponent();
                                    }
                                }));
                                contentBuilder.AddAttribute(55, "RowTemplate", (RenderFragment<SignUpDetail>)(context => rowBuilder =>
                                {
                                    rowBuilder.OpenComponent<MudTd>(56);
                                    rowBuilder.AddAttribute(57, "DataLabel", "姓名");
                                    rowBuilder.AddAttribute(58, "ChildContent", (RenderFragment)(cell => cell.AddContent(59, context.SignUpName)));
                                    rowBuilder.CloseComponent();
                                    rowBuilder.OpenComponent<MudTd>(61);
                                    rowBuilder.AddAttribute(62, "DataLabel", "電話");
                                    rowBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(cell => cell.AddContent(64, context.SignUpPhone)));
                                    rowBuilder.CloseComponent();
                                    rowBuilder.OpenComponent<MudTd>(66);
                                    rowBuilder.AddAttribute(67, "DataLabel", "身分證字號");
                                    rowBuilder.AddAttribute(68, "ChildContent", (RenderFragment)(cell => cell.AddContent(69, context.SignUpPid)));
                                    rowBuilder.CloseComponent();
                                    foreach (int item in times)
                                    {
                                        rowBuilder.OpenComponent<MudTd>(70);
                                        // MudTd shows DataLabel as the cell's caption when the
                                        // table collapses into its stacked small-screen layout.
                                        rowBuilder.AddAttribute(71, "DataLabel", "第" + item.ToString() + "次簽到");
                                        rowBuilder.AddAttribute(72, "ChildContent", (RenderFragment)(cell =>
                                        {
                                            // Reads the round's value by reflection, for example
                                            // StrSignUpTime2 for round 2. SignTimes must not
                                            // exceed the number of StrSignUpTimeN properties on
                                            // SignUpDetail, or GetProperty returns null and
                                            // GetValue throws a NullReferenceException.
                                            cell.AddContent(73, context.GetType().GetProperty("StrSignUpTime" + item.ToString()).GetValue(context));
                                        }));
                                        rowBuilder.CloseComponent();
                                    }
                                }));
                                contentBuilder.AddAttribute(74, "PagerContent", (RenderFragment)(pagerBuilder =>
                                {
                                    pagerBuilder.OpenComponent<MudTablePager>(75);
                                    // The page-size choices come from the shared options service.
                                    pagerBuilder.AddAttribute(76, "PageSizeOptions", _optionsService.GetPageCount());
                                    pagerBuilder.CloseComponent();
                                }));
                                // Stores the rendered table instance in the `table` field so that
                                // the methods below can reload it.
                                contentBuilder.AddComponentReferenceCapture(77, value => table = (MudTable<SignUpDetail>)value);
                                contentBuilder.CloseComponent();

                                contentBuilder.CloseElement();
                                contentBuilder.CloseElement();

                                contentBuilder.OpenElement(79, "div");
                                contentBuilder.AddAttribute(80, "class", "row");
                                contentBuilder.OpenElement(81, "div");
                                contentBuilder.AddAttribute(82, "class", "col-12 pa-4 justify-center my-4 mud-text-align-center");
                                contentBuilder.OpenComponent<MudButton>(83);
                                contentBuilder.AddAttribute(84, "Variant", Variant.Filled);
                                contentBuilder.AddAttribute(85, "Color", Color.Secondary);
                                contentBuilder.AddAttribute(86, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                                {
                                    // Client-side navigation (forceLoad false) that adds a history
                                    // entry (replace false), back to the session list at the page
                                    // and sort taken from the route.
                                    _navigation.NavigateTo($"/signin/{CurrentPage}/{SoryType}/{SortLabel}", false, false);
                                }));
                                contentBuilder.AddAttribute(87, "Class", "mx-2");
                                contentBuilder.AddAttribute(88, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(89, "返回")));
                                contentBuilder.CloseComponent();
                                contentBuilder.CloseElement();
                                contentBuilder.CloseElement();
                            }));
                            cardBuilder.CloseComponent();
                        }));
                        panelBuilder.CloseComponent();
                    }));
                    tabsBuilder.CloseComponent();
                }));
                containerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // A short-lived context from the factory, disposed when loading ends; loading is
            // synchronous, so `data` and `times` are ready before the first render.
            using (BrabeTiaContext db = _dbContextFactory.CreateDbContext())
            {

                items = _commonService.GetBreadcrumbItem(83);
                // An id that matches no event gives an empty one, which has no rounds.
                data = db.ActivitySetting.Where(e => e.ActivitySettingId == Id).FirstOrDefault() ?? new ActivitySetting();


                // With SignTimes 0, or for the empty session of an unknown id, the loop adds
                // nothing and the table shows only the three fixed columns.
                for (int i = 1; i <= data.SignTimes; i++)
                {
                    times.Add(i);
                }
                base.OnInitialized();
            }
        }

        protected async Task TabChange(int i) {

        }

        /// <summary>The participants of this session, with their check-in times.</summary>
        protected async Task<TableData<SignUpDetail>> ServerReload(TableState state, CancellationToken token)
        {
            // The empty event of an unknown id (key 0) lists no one, not the participants saved
            // without an event.
            return await _context.SignUpDetail.AsNoTracking().Where(e => data.ActivitySettingKey != 0 && e.ActivitySettingKey == data.ActivitySettingKey).OrderBy(e => e.SignUpDetailKey).ToMudTableDataAsync(state);
        }

        /// <summary>Stores on the session how many participants are signed up for it.</summary>
        protected void ReCount()
        {
            // Uses its own context, so the count sees rows already written by SaveOne or AddItem.
            using var context = _dbContextFactory.CreateDbContext();
            int count = context.SignUpDetail.Where(e => e.ActivitySettingKey == data.ActivitySettingKey).Count();
            // The Z.EntityFramework.Plus batch Update sends one UPDATE statement at once, with no
            // SaveChanges, and sets SignUpCount on every session row with this key.
            context.ActivitySetting.Where(e => e.ActivitySettingKey == data.ActivitySettingKey).Update(e => new ActivitySetting { SignUpCount = count });
        }

        /// <summary>
        /// The parameter `data` hides the field of the same name, so the key below is the key of
        /// the row passed in, not that of the session.
        /// </summary>
        protected void Delete(SignUpDetail data)
        {
            using (BrabeTiaContext db = new BrabeTiaContext(_dbOptions))
            {
                // The batch Delete runs at once as a single DELETE, so the SaveChanges that
                // follows has no tracked change from it to write.
                db.SignUpDetail.Where(e => e.SignUpDetailKey == data.SignUpDetailKey).Delete();
                db.SaveChanges();
            }
            table.ReloadServerData();

        }
        /// <summary>
        /// Runs on the table's commit-edit click. It writes the selected row, then reloads the
        /// table and then recounts the session, in that order.
        /// </summary>
        private async Task SaveOne(MouseEventArgs mouseEventArgs)
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                var user = _userService.getCurrentUser();


                // Matches the row by its SignUpDetailId and sets only these fields in one batch
                // UPDATE, with the current user and time as the last editor; columns left out keep
                // their stored values.
                context.SignUpDetail.Where(e => e.SignUpDetailId == selectedData.SignUpDetailId).Update(e => new SignUpDetail() { LastUpdateBy = user.UserInfoId, LastUpdateTime = DateTime.Now, SignUpName= selectedData.SignUpName , SignUpPhone =selectedData.SignUpPhone, SignUpContent =selectedData.SignUpContent , ActivityChargeKey = selectedData.ActivityChargeKey , SignUpPid = selectedData.SignUpPid });

                await context.SaveChangesAsync();


            }
            // Reloading fetches the rows again, so the table shows what is now stored and not only
            // the local edits.
            await table.ReloadServerData();
            ReCount();
        }
        /// <summary>
        /// Adds a blank participant to this session, linked to the SignUp whose SignUpId equals the
        /// route Id and to the first charge of the activity.
        /// </summary>
        public async Task AddItem()
        {
            using (var context = _dbContextFactory.CreateDbContext()) {

                var user = _userService.getCurrentUser();
                // When no SignUp has this id, `signup` is null and reading signup.SignUpKey below
                // throws a NullReferenceException before anything is saved.
                var signup = context.SignUp.Where(e => e.SignUpId == Id).FirstOrDefault();

                // Picks the charge with the lowest SortBy for the activity; when the activity has
                // none, the new row gets ActivityChargeKey 0.
                var charge = context.ActivityCharge.Where(e => e.ActivityKey == data.ActivityKey).OrderBy(e=>e.SortBy).FirstOrDefault();

                var item = new SignUpDetail()
                {
                    SignUpKey = signup.SignUpKey,
                    SignUpDetailId = Guid.NewGuid(),
                    CreatedBy = user.UserInfoId,
                    CreatedTime = DateTime.Now,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    SignUpId = Id,
                    ActivitySettingKey = data.ActivitySettingKey,
                    ActivityChargeKey = charge != null ?charge.ActivityChargeKey :0
                    
                };
                // Add followed by SaveChanges inserts the row; the reload and ReCount that follow
                // then show it and include it in SignUpCount.
                context.SignUpDetail.Add(item);
                context.SaveChanges();

                await table.ReloadServerData();
                ReCount();
            }


        }
    }
}
