/*
 * A dialog, built by hand in BuildRenderTree, where the signed-in user lists, adds, edits and
 * deletes their own quick links, each pointing at a child program they hold an enter right on.
 * OnInitialized loads the allowed programs into programs first, and then GetQuickLinkData joins
 * the user's stored links against that list to fill in display names. Add, SaveOne and Delete each
 * write through a new BrabeTiaContext built from _dbOptions, show a message box, and then reload
 * QuickLinkList. Because names are looked up in programs, programs must be filled before
 * GetQuickLinkData runs.
 */
#nullable disable
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Service.Core;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using MudBlazor.Services;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore.Storage;
using Serilog;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Admin
{
    public class QuickLInkDialog:BaseComponent
    {
        [Inject]
        private MenuService _menuService { get; set; }
 
        /// <summary>
        /// Child programs the current user may enter. GetQuickLinkData takes link names from it,
        /// and the edit row's select takes its options from it, so a link whose program is missing
        /// here shows an empty name.
        /// </summary>
        protected List<Models.Core.Program> programs { get; set; } = new();
        /// <summary>
        /// Set by the reference capture at the end of BuildRenderTree.
        /// </summary>
        protected MudTable<QuickLink> table;
        protected List<QuickLink> QuickLinkList { get; set; }= new ();
        /// <summary>
        /// The row the table reports as selected. SaveOne writes this object's SortBy and
        /// ProgramId, so the edit row's changes reach the database through it.
        /// </summary>
        protected QuickLink selectedData;

        #region 畫面

        /// <summary>
        /// The sequence numbers are fixed literals so the renderer can match frames across renders.
        /// The table's Items is QuickLinkList itself, so reassigning that list in GetQuickLinkData
        /// changes what the next render shows.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<MudTable<QuickLink>>(2);
                dialogBuilder.AddAttribute(3, "Items", QuickLinkList);
                dialogBuilder.AddAttribute(4, "Dense", false);
                dialogBuilder.AddAttribute(5, "Hover", true);
                dialogBuilder.AddAttribute(6, "Height", "400px");
                // The commit button carries no row, so SaveOne works from selectedData rather than
                // from an argument.
                dialogBuilder.AddAttribute(7, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveOne));
                dialogBuilder.AddAttribute(8, "SelectedItem", selectedData);
                dialogBuilder.AddAttribute(9, "SelectedItemChanged", EventCallback.Factory.Create<QuickLink>(this, (QuickLink value) => { selectedData = value; }));
                dialogBuilder.AddAttribute(10, "ToolBarContent", (RenderFragment)(toolBarBuilder =>
                {
                    toolBarBuilder.OpenComponent<MudIconButton>(11);
                    toolBarBuilder.AddAttribute(12, "Icon", Icons.Material.Outlined.Add);
                    toolBarBuilder.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                    toolBarBuilder.CloseComponent();
                }));
                dialogBuilder.AddAttribute(14, "HeaderContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<MudTh>(15);
                    headerBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddMarkupContent(17, "連結名稱")));
                    headerBuilder.CloseComponent();
                    headerBuilder.OpenComponent<MudTh>(19);
                    headerBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddMarkupContent(21, "排序")));
                    headerBuilder.CloseComponent();
                }));
                // Read-only row: Name comes from the join in GetQuickLinkData, and SortBy is shown
                // as stored.
                dialogBuilder.AddAttribute(22, "RowTemplate", (RenderFragment<QuickLink>)(context => rowBuilder =>
                {
                    rowBuilder.OpenComponent<MudTd>(23);
                    rowBuilder.AddAttribute(24, "DataLabel", "連結名稱");
                    rowBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(26, context.Name)));
                    rowBuilder.CloseComponent();
                    rowBuilder.OpenComponent<MudTd>(28);
                    rowBuilder.AddAttribute(29, "DataLabel", "排序");
                    rowBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(31, context.SortBy)));
                    rowBuilder.CloseComponent();
                    rowBuilder.OpenComponent<MudTd>(33);
                    rowBuilder.AddAttribute(34, "DataLabel", "操作");
                    rowBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        tdBuilder.OpenComponent<MudTooltip>(36);
                        tdBuilder.AddAttribute(37, "Text", "Delete");
                        tdBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(tooltipBuilder =>
                        {
                            tooltipBuilder.OpenComponent<MudIconButton>(39);
                            tooltipBuilder.AddAttribute(40, "Icon", Icons.Material.Filled.Delete);
                            // The lambda captures this row's context, so each button deletes its
                            // own row object.
                            tooltipBuilder.AddAttribute(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                            tooltipBuilder.CloseComponent();
                        }));
                        tdBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                // The edit controls write straight into the row object held in QuickLinkList.
                // Nothing is stored until commit calls SaveOne.
                dialogBuilder.AddAttribute(42, "RowEditingTemplate", (RenderFragment<QuickLink>)(context => rowBuilder =>
                {
                    rowBuilder.OpenComponent<MudTd>(43);
                    rowBuilder.AddAttribute(44, "DataLabel", "連結名稱");
                    rowBuilder.AddAttribute(45, "Style", "text-align:center");
                    rowBuilder.AddAttribute(46, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        // The select's value is ProgramId, and it offers only the entries in
                        // programs, shown by ProgramName.
                        tdBuilder.OpenComponent<MudSelect<int>>(47);
                        tdBuilder.AddAttribute(48, "Label", "連結名稱");
                        tdBuilder.AddAttribute(49, "Value", context.ProgramId);
                        tdBuilder.AddAttribute(50, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { context.ProgramId = value; }));
                        tdBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(selectBuilder =>
                        {
                            foreach (var item in programs)
                            {
                                selectBuilder.OpenComponent<MudSelectItem<int>>(52);
                                selectBuilder.AddAttribute(53, "Value", item.ProgramId);
                                selectBuilder.AddAttribute(54, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(55, item.ProgramName)));
                                selectBuilder.CloseComponent();
                            }
                        }));
                        tdBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                    rowBuilder.OpenComponent<MudTd>(57);
                    rowBuilder.AddAttribute(58, "DataLabel", "排序");
                    rowBuilder.AddAttribute(59, "Style", "text-align:center");
                    rowBuilder.AddAttribute(60, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        // A numeric field bound to SortBy, which GetQuickLinkData sorts on after a
                        // reload.
                        tdBuilder.OpenComponent<MudTextField<int>>(61);
                        tdBuilder.AddAttribute(62, "InputType", InputType.Number);
                        tdBuilder.AddAttribute(63, "Style", "text-align:center");
                        tdBuilder.AddAttribute(64, "Value", context.SortBy);
                        tdBuilder.AddAttribute(65, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { context.SortBy = value; }));
                        tdBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                dialogBuilder.AddComponentReferenceCapture(66, value => table = (MudTable<QuickLink>)value);
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion

        #region 操作


        /// <summary>
        /// With no current user, nothing is loaded and both lists stay empty.
        /// </summary>
        protected override void OnInitialized()
        {
            var user = _userService.getCurrentUser();
            if (user == null)
                return;

            // Only programs with a nonzero PProgramId are kept. Because childPrograms is an
            // in-memory list, the Join below runs as Enumerable.Join: it reads UserRight rows and
            // then keeps those for this user with IsEnter true. One program appears once for each
            // matching right row.
            var childPrograms = _menuService.GetPrograms().Where(e => e.PProgramId != 0).ToList();
            //該user有的權限


            programs = childPrograms.Join(_context.UserRight, a => a.ProgramId, b => b.ItemId,
                            (a, b) => new { a, b }).Where(a => a.b.UserId == user.UserInfoId && a.b.IsEnter == true)
                        .Select(a => a.a).ToList();

            // Runs after programs is set so that link names can be resolved.
            GetQuickLinkData();
        }

        /// <summary>
        /// A left join keeps every stored link of the user even when its ProgramId is not in
        /// programs; such links get an empty Name. The result is ordered by SortBy, so links stored
        /// with 20 and 10 are listed as 10, 20. The rows are new QuickLink objects, not entities
        /// tracked by _context.
        /// </summary>
        protected void GetQuickLinkData()
        {
            var user = _userService.getCurrentUser();
            if (user == null)
                return;
            
            var tempQuickLinkList = _context.QuickLink.Where(e => e.UserInfoId == user.UserInfoId).AsNoTracking().ToList();
            //取得該操作者的uLink
            this.QuickLinkList = (from a in tempQuickLinkList
                join b in programs
                    on a.ProgramId equals b.ProgramId
                    into t
                from program in t.DefaultIfEmpty()
                where a.UserInfoId == user.UserInfoId
                orderby a.SortBy
                select new QuickLink()
                {
                    QuickLinkId = a.QuickLinkId,
                    ProgramId = a.ProgramId,
                    UserInfoId = a.UserInfoId,
                    SortBy = a.SortBy,
                    Name  = ((program != null) ? program.ProgramName : "")
                }).ToList();
        }

        /// <summary>
        /// Adds a blank link for the current user: it has no ProgramId set and its name stays empty
        /// until an edit picks a program.
        /// </summary>
        protected async Task Add()
        {
            var user = _userService.getCurrentUser();
            if (user == null)
            {
                await _dialogService.ShowMessageBox("", "新增失敗", yesText: "OK");
                return;
            }

            // Caps the list at four links, counted from the list in memory rather than from the
            // database.
            if (this.QuickLinkList.Count() >= 4)
            {
                await _dialogService.ShowMessageBox("失敗", "最多只能新增四筆", yesText: "OK",options: new DialogOptions {NoHeader = true});
                return;
            }

            // The next sort value is the current maximum plus 10: an empty list gives 0 + 10 = 10,
            // and sort values of 10 and 30 give 40.
            var newSortBy = this.QuickLinkList
                .OrderByDescending(e => e.SortBy).Select(e => e.SortBy).FirstOrDefault() + 10;
            try
            {
                // A separate short-lived context does the write, so nothing stays tracked in it
                // afterwards.
                using (var db = new BrabeTiaContext(_dbOptions))
                {

                    
                    var quickLink = new QuickLink()
                    {
                        QuickLinkId = Guid.NewGuid(),
                        SortBy = newSortBy,
                        UserInfoId = user.UserInfoId
                    };
                    db.QuickLink.Add(quickLink);
                    db.SaveChanges();
                }

                await _dialogService.ShowMessageBox("", "新增成功", yesText: "OK");
            }
            catch (Exception e)
            {
                // The exception is not logged here, unlike in SaveOne and Delete; only the failure
                // message is shown.
                await _dialogService.ShowMessageBox("", "新增失敗", yesText: "OK");
            }


            // The list is reloaded after success and after failure alike, so the table shows what
            // the database holds.
            this.GetQuickLinkData();

        }

        /// <summary>
        /// Z.EntityFramework.Plus Update issues one UPDATE statement for the row with
        /// selectedData's key, setting only SortBy and ProgramId; other columns are left alone. If
        /// selectedData is null, the exception is caught, logged, and reported as a failed edit.
        /// </summary>
        protected async Task SaveOne(MouseEventArgs mouseEventArgs)
        {
            try
            {
                using (var db = new BrabeTiaContext(_dbOptions))
                {
                    db.QuickLink.Where(e => e.QuickLinkId == this.selectedData.QuickLinkId)
                        .Update(e => new QuickLink()
                            {
                                SortBy = selectedData.SortBy,
                                ProgramId = selectedData.ProgramId,



                            });
                    // The batch Update has already run against the database, so this context has
                    // no tracked changes left to save.
                    db.SaveChanges();
                }
                await _dialogService.ShowMessageBox("", "修改成功", yesText: "OK");


            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                await _dialogService.ShowMessageBox("", "修改失敗", yesText: "OK");
            }


            // Reloading replaces the edited row objects with fresh copies from the database, which
            // drops any unsaved values after a failure.
            this.GetQuickLinkData();
        }

        /// <summary>
        /// data is a detached copy made by GetQuickLinkData. Remove on the new context attaches it
        /// in the Deleted state, so SaveChanges deletes it by its QuickLinkId key.
        /// </summary>
        protected async Task Delete(QuickLink data)
        {
            try
            {
                using (var db = new BrabeTiaContext(_dbOptions))
                {
                    db.QuickLink.Remove(data);
                    db.SaveChanges();
                }
                await _dialogService.ShowMessageBox("", "刪除成功", yesText: "OK");
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                await _dialogService.ShowMessageBox("", "刪除失敗", yesText: "OK");
            }


            // The reload happens whether the delete succeeded or failed.
            this.GetQuickLinkData();
        }

        #endregion
    }
}
