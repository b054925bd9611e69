/*
 * Admin page that lists, searches, adds, edits and deletes the specs of one product class, chosen
 * by the productclasskey route value. The render tree is built by hand: BuildRenderTree places a
 * breadcrumb header and a container, and BuildTable pulls the toolbar, header, row and edit-row
 * fragments into a MudTable. The data list is the state that every handler replaces or changes and
 * that the table renders. A ProductClassKey of 0 marks a row that exists only in memory: Create
 * adds such rows, SaveOne inserts them instead of updating, and Delete just drops them from the
 * list.
 */
using BrabeTia.Context;
using BrabeTia.Models;
using BrabeTia.Models.Core;
using BrabeTia.Models.Products;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Prodocts
{
    /// <summary>
    /// Only users in the Admin role reach this page; the int constraint makes the router match only
    /// numeric keys, e.g. /spec/5, which bind to productclasskey.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/spec/{productclasskey:int}")]

    public class Spec : BaseComponent
    {
        /// <summary>
        /// Set by the reference capture in BuildTable once the table has rendered, so it is null
        /// before the first render.
        /// </summary>
        private MudTable<BrabeTia.Models.Products.Spec> table;

        /// <summary>
        /// Last text typed into the search box; the filter lambda in OnSearch reads it.
        /// </summary>
        string searchString = null;
        /// <summary>
        /// Row last reported by the table's SelectedItemChanged callback; SaveOne writes this row,
        /// so it has to be set before an edit is committed.
        /// </summary>
        Models.Products.Spec selectedData = null;                

        /// <summary>
        /// Sequence numbers restart at 0 in each builder callback and stay fixed literals so the
        /// renderer can match frames between renders.
        /// </summary>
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

        private void BuildTable(RenderTreeBuilder builder)
        {
            // Items is bound to the data list at render time, so a handler that replaces data
            // shows its result on the next render; the two templates switch a row between display
            // and inline edit.
            builder.OpenComponent<MudTable<Models.Products.Spec>>(0);
            builder.AddAttribute(1, "Dense", false);
            builder.AddAttribute(2, "Hover", true);
            builder.AddAttribute(3, "Items", data);
            builder.AddAttribute(4, "FixedHeader", true);
            builder.AddAttribute(5, "Striped", false);
            builder.AddAttribute(6, "ReadOnly", false);
            builder.AddAttribute(7, "Height", "400px");
            // The commit button of inline editing runs SaveOne.
            builder.AddAttribute(8, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveOne));
            builder.AddAttribute(9, "SelectedItem", selectedData);
            // The table's selection flows back into selectedData here, which gives SaveOne its
            // target row.
            builder.AddAttribute(10, "SelectedItemChanged", EventCallback.Factory.Create<Models.Products.Spec>(this, value => selectedData = value));
            builder.AddAttribute(11, "ToolBarContent", (RenderFragment)BuildToolBar);
            builder.AddAttribute(12, "HeaderContent", (RenderFragment)BuildHeader);
            builder.AddAttribute(13, "RowTemplate", (RenderFragment<Models.Products.Spec>)BuildRow);
            builder.AddAttribute(14, "RowEditingTemplate", (RenderFragment<Models.Products.Spec>)BuildEditRow);
            builder.AddAttribute(15, "PagerContent", (RenderFragment)(pager =>
            {
                pager.OpenComponent<MudTablePager>(0);
                // Page sizes offered in the pager come from the options service.
                pager.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
                pager.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(16, component => table = (MudTable<Models.Products.Spec>)component);
            builder.CloseComponent();
        }

        private void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTooltip>(0);
            // 新增 means add; the button calls Create, which puts a blank row at the top.
            builder.AddAttribute(1, "Text", "新增");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudIconButton>(0);
                content.AddAttribute(1, "Icon", Icons.Material.Outlined.Add);
                content.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Create));
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.OpenComponent<MudSpacer>(3);
            builder.CloseComponent();
            builder.OpenComponent<MudTextField<string>>(4);
            // Each change of the field value runs OnSearch, which reloads and refilters data.
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, s => OnSearch(s)));
            builder.AddAttribute(6, "Placeholder", "Search");
            builder.AddAttribute(7, "Adornment", Adornment.Start);
            builder.AddAttribute(8, "AdornmentIcon", Icons.Material.Filled.Search);
            builder.AddAttribute(9, "IconSize", Size.Medium);
            builder.AddAttribute(10, "Class", "mt-0");
            builder.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "Style", "text-align:center");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTableSortLabel<Models.Products.Spec>>(0);
                header.AddAttribute(1, "SortLabel", "ProductClassName");
                // Sorting uses this SortBy delegate, so clicking the label orders the loaded rows
                // by SpecName.
                header.AddAttribute(2, "SortBy", new Func<Models.Products.Spec, object>(x => x.SpecName));
                header.AddAttribute(3, "ChildContent", (RenderFragment)(label => label.AddContent(0, "規格名稱")));
                header.CloseComponent();
            }));
            builder.CloseComponent();
            // Empty header cell above the delete-button column of each row.
            builder.OpenComponent<MudTh>(3);
            builder.AddAttribute(4, "Style", "text-align:center");
            builder.CloseComponent();
        }

        /// <summary>
        /// Display template with a name cell and a delete-button cell; the lambda captures item, so
        /// each button deletes its own row.
        /// </summary>
        private RenderFragment BuildRow(Models.Products.Spec item) => builder =>
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", "規格名稱");
            builder.AddAttribute(2, "Style", "text-align:center");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, item.SpecName)));
            builder.CloseComponent();
            builder.OpenComponent<MudTd>(4);
            builder.AddAttribute(5, "DataLabel", "");
            builder.AddAttribute(6, "Style", "text-align:center");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTooltip>(0);
                cell.AddAttribute(1, "Text", "Delete");
                cell.AddAttribute(2, "ChildContent", (RenderFragment)(tip =>
                {
                    tip.OpenComponent<MudIconButton>(0);
                    tip.AddAttribute(1, "Icon", Icons.Material.Filled.Delete);
                    tip.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item)));
                    tip.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Edit template: the text field writes straight into item.SpecName on every change, so the
        /// list entry already holds the new name when SaveOne runs.
        /// </summary>
        private RenderFragment BuildEditRow(Models.Products.Spec item) => builder =>
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", "規格名稱");
            builder.AddAttribute(2, "Style", "text-align:center");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTextField<string>>(0);
                cell.AddAttribute(1, "Variant", Variant.Text);
                cell.AddAttribute(2, "Style", "text-align:center");
                cell.AddAttribute(3, "Value", item.SpecName);
                cell.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => item.SpecName = value));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Bound from the route; every query in this component filters specs by this key.
        /// </summary>
        [Parameter]
        public int productclasskey { get; set; }

        protected override void OnInitialized()
        {
            
            // The first load shows only this category's specs, newest first. They are not
            // tracked: Delete's SaveChangesAsync would write their abandoned inline edits.
            data = _context.Spec.AsNoTracking().Where(e => e.ProductClassKey == productclasskey).OrderByDescending(e => e.CreatedTime).ToList();
            // Breadcrumb entries for PageHeader come from the common service.
            items = _commonService.GetBreadcrumbItem(58);

        }

        private void OnSearch(string text)
        {
            searchString = text;
            {
                // Every search reloads the current category from the database, which drops any
                // filter from an earlier search and any unsaved rows.
                data = _context.Spec.AsNoTracking().Where(e => e.ProductClassKey == productclasskey).ToList();
            }
            // Example: typing "A" keeps specs whose name contains "A" by an ordinal,
            // case-sensitive match done in memory, skipping null names; clearing the box leaves
            // the whole reloaded category.
            if (!string.IsNullOrEmpty(text))
                data = data.Where(e =>
                                                 e.SpecName != null && e.SpecName.Contains(searchString)).ToList();
        }


        private string CusStatus { get; set; } = "";

        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// Rows the table shows; each handler replaces or edits this list.
        /// </summary>
        private List<BrabeTia.Models.Products.Spec> data { get; set; } = new List<BrabeTia.Models.Products.Spec>();


        /// <summary>
        /// Adds an unsaved row with ProductClassKey 0 and only CreatedTime set; nothing reaches the
        /// database until SaveOne.
        /// </summary>
        private async Task Create()
        {
            data.Insert(0, new BrabeTia.Models.Products.Spec()
            {
                CreatedTime = DateTime.Now,

            });
           // Reorders newest first so the new row stays on top: rows at 10:00 and 09:00 plus a new
           // one at 10:05 end up as 10:05, 10:00, 09:00.
           await Task.Run(() =>
            {
                data = data.OrderByDescending(e => e.CreatedTime).ToList();
            });

        }

        /// <summary>
        /// Saves selectedData through a context created for this call and disposed when the using
        /// block ends.
        /// </summary>
        private async Task SaveOne(MouseEventArgs mouseEventArgs)
        {

            var user = _userService.getCurrentUser();
            // This local context hides the injected one inside the block; this._context further
            // down reaches the component's own context.
            using (BrabeTiaContext _context = new BrabeTiaContext(_dbOptions))
            {
                // The class row supplies ProductClassId for new specs and for the reload filter.
                var classdata = _context.ProductClass.Where(e=> e.ProductClassKey == productclasskey).FirstOrDefault();
                // Key 0 means a row from Create that was never stored, so a new entity is built
                // with a fresh SpecId, audit fields for the current user and both class
                // identifiers.
                if (selectedData.ProductClassKey == 0)
                {
                    _context.Spec.Add(new Models.Products.Spec()
                    {
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LastUpdateBy = user.UserInfoId,
                        LastUpdateTime = DateTime.Now,
                        SpecName = selectedData.SpecName,
                        SpecId = Guid.NewGuid(),
                        ProductClassKey = productclasskey,
                        ProductClassId = classdata.ProductClassId

                    });
                }
                else
                {
                    // Stored rows are changed with the Z.EntityFramework.Plus batch Update, which
                    // issues the UPDATE at this call instead of going through the change tracker;
                    // only LastUpdateBy, LastUpdateTime and SpecName are set.
                    _context.Spec.Where(e => e.SpecKey == selectedData.SpecKey).Update(e => new Models.Products.Spec()
                    {
                        LastUpdateBy = user.UserInfoId,
                        LastUpdateTime = DateTime.Now,
                        SpecName = selectedData.SpecName                       

                    });
                }
                // Writes the tracked Add from the insert path; the batch update has already run by
                // this point.
                await _context.SaveChangesAsync();

                // Replaces data with the stored specs of this class, so a row inserted above now
                // carries its database keys.
                data = this._context.Spec.Where(e => e.ProductClassKey == productclasskey && e.ProductClassId== classdata.ProductClassId).AsNoTracking().ToList();
            }
        }



        /// <summary>
        /// The parameter shadows the data property, so the list is reached as this.data.
        /// </summary>
        private async Task Delete(Models.Products.Spec data)
        {
            // Asks for confirmation; the empty noText hides that button, only 是 returns true, and
            // 否 or dismissing the box leaves result not true, so nothing is deleted.
            bool? result = await _dialogService.ShowMessageBox(
            "確認",
            "是否刪除",
            yesText: "是", noText: "", cancelText: "否", options: new DialogOptions() { NoHeader = true });

            if (result == true)
            {
                // An unsaved row exists only in the list, so removing it there is enough.
                if (data.ProductClassKey == 0)
                {
                    this.data.Remove(data);
                }
                else
                {
                    // The batch Delete runs the DELETE at this call; the reload then shows the
                    // class newest first again.
                    _context.Spec.Where(e => e.SpecKey == data.SpecKey)
                        .Delete();
                    await _context.SaveChangesAsync();
                    this.data = _context.Spec.AsNoTracking().Where(e => e.ProductClassKey == productclasskey)
                            .OrderByDescending(e => e.CreatedTime).ToList();
                };
            };            
        }
    }
}
