/*
 * Drives a MudBlazor server-side table of ProductGroup bundles for the current culture, with
 * filters for active status, class and search text. ServerReload builds its query from component
 * state (IsActive, ClassId, searchString), and the CheckChange, OnSearch and DoChangeState
 * handlers set that state and then ask the table to reload. swChange, CopyProduct and Delete each
 * open their own BrabeTiaContext from _dbOptions, while the list query uses the shared _context.
 * OnInitialized must run first: it loads the breadcrumbs and the current user, whose UserInfoId
 * CopyProduct writes into the audit fields.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.Products;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Prodocts
{
    public class ProductCombintBase : BaseComponent
    {

        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();


        protected MudText MudText;
        /// <summary>
        /// Bound to the page's table; the handlers call ReloadServerData on it, which runs
        /// ServerReload again with the current filters.
        /// </summary>
        protected MudTable<ProductGroup> table;
        [Parameter] public int CurrentPage { get; set; }


        [Parameter] public int SoryType { get; set; }
        [Parameter] public string SortLabel { get; set; } = "";
        [Parameter] public string ClassId { get; set; }
        [Parameter] public string searchString { get; set; }
        /// <summary>
        /// When true, the list shows only active bundles; when false, active and inactive bundles
        /// both appear.
        /// </summary>
        protected bool IsActive { get; set; }
        protected UserInfo user;
        /// <summary>
        /// Filters are applied in order: active flag, class, search text, then current culture. The
        /// result is sorted by SortBy before paging.
        /// </summary>
        protected async Task<TableData<ProductGroup>> ServerReload(TableState state, CancellationToken cancellationToken)
        {

            IQueryable<ProductGroup> query = _context.ProductGroup;

            if (IsActive == true)
            {
                query = query.Where(e => e.IsActive == true);
            }

            if (!string.IsNullOrEmpty(ClassId) && ClassId != "")
            {
                // A bundle matches when at least one of its class links has this ProductClassId.
                query = query.Where(e => _context.ProductGroupToClass.Where(c => c.ProductGroupId == e.ProductGroupId && c.ProductClassId.ToString() == ClassId).Count() > 0);
            }

            if (!string.IsNullOrEmpty(searchString) && searchString != "")
            {
                // Search matches part of the bundle name, or a description equal to the whole
                // search text.
                query = query.Where(e => e.ProductGroupName.Contains(searchString) || e.ProductGroupDesc == searchString);
            }

            // Only rows whose LCID matches the thread's current culture are listed, so each
            // language keeps its own set of bundles.
            query = query.Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).OrderBy(e => e.SortBy);

            int take = state.PageSize;
            // MudTable pages are zero-based, so page 2 with a page size of 10 gives skip 20 and
            // take 10.
            int skip = (state.Page) * state.PageSize;

            // The count runs on the unpaged query, so TotalItems covers every match and the table
            // can show the full page count.
            var totalItems = await query.CountAsync();
            var item = await query.Skip(skip).Take(take).ToListAsync();

            return new TableData<ProductGroup>()
            {

                Items = item,
                TotalItems = totalItems
            };

        }
        /// <summary>
        /// Stores the toggle value before reloading, because ServerReload reads IsActive when it
        /// builds the query.
        /// </summary>
        protected void CheckChange(bool data)
        {
            IsActive = data;
            table.ReloadServerData();
        }
        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(57);
            user = _userService.getCurrentUser();

            // A value of "@" in these parameters is turned into an empty string, and an empty
            // string turns that filter off in ServerReload.
            if (!string.IsNullOrEmpty(searchString))
            {
                if (searchString == "@")
                {
                    searchString = "";
                }
            }

            if (!string.IsNullOrEmpty(ClassId))
            {
                if (ClassId == "@")
                {
                    ClassId = "";
                }
            }


           
            base.OnInitialized();
        }
        protected async Task Add()
        {
            // Each new bundle opens the data page with a fresh Guid in the URL.
            await Task.Run(() =>
            {
           _navigation.NavigateTo("/productcombint/data/" + Guid.NewGuid().ToString());
          

        } );
        }

        /// <summary>
        /// Replaces the search text and reloads the table, so paging and the other filters are
        /// applied again to the new text.
        /// </summary>
        protected  void OnSearch(string text)
        {
            searchString = text;

            table.ReloadServerData();
        }
        protected async Task swChange(ProductGroup data)
        {

            try
            {
                using (BrabeTiaContext context = new BrabeTiaContext(_dbOptions))
                {
                    // The batch Update from Z.EntityFramework.Plus runs directly in the database
                    // and sets IsActive to the opposite of the value held by the passed row.
                    context.ProductGroup.Where(e => e.ProductGroupKey == data.ProductGroupKey).Update(e => new ProductGroup
                    {
                        IsActive = !data.IsActive
                    });

                    context.SaveChanges();
                    await table.ReloadServerData();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");

                await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK");
                StateHasChanged();
            }
        }
        protected async Task CopyProduct(ProductGroup data)
        {
            try
            {
                using (BrabeTiaContext context = new BrabeTiaContext(_dbOptions))
                {
                    // The copy is placed after the highest SortBy in the current culture. For
                    // example, a highest value of 40 gives 50; with no rows, FirstOrDefault
                    // returns 0 and the copy gets 10.
                    int sortBy = _context.ProductGroup.OrderByDescending(e => e.SortBy).Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).Select(e => e.SortBy).FirstOrDefault() + 10;

                    var pId = Guid.NewGuid();

                    // The row is read without tracking so it can be changed and added again as a
                    // new entity. Setting its key to 0 lets the database assign a new one.
                    var newPro = context.ProductGroup.AsNoTracking().Where(e => e.ProductGroupId == data.ProductGroupId).FirstOrDefault();
                    newPro.ProductGroupKey = 0;
                    newPro.ProductGroupId = pId;
                    newPro.ProductGroupName = "複製" + newPro.ProductGroupName;
                    newPro.CreatedTime = DateTime.Now;
                    newPro.LastUpdateTime = DateTime.Now;
                    newPro.CreatedBy = user.UserInfoId;
                    newPro.LastUpdateBy = user.UserInfoId;
                    newPro.SortBy = sortBy;
                    newPro.LCID = CultureInfo.CurrentCulture.LCID;
                    context.ProductGroup.Add(newPro);
                    // This first save gives newPro its generated ProductGroupKey, which the copied
                    // description and item rows need below.
                    context.SaveChanges();




                    // Class links are copied with only their bundle Guid replaced. They are saved
                    // with the descriptions and items in the final SaveChanges.
                    var eto_ProductGroupToClass = context.ProductGroupToClass.AsNoTracking().Where(e => e.ProductGroupId == data.ProductGroupId).ToList();

                    foreach (var ei in eto_ProductGroupToClass)
                    {
                        ei.ProductGroupId = pId;
                        ei.ProductGroupToClassKey = 0;
                    }

                    context.AddRange(eto_ProductGroupToClass);



                    // Description rows are found here by the source bundle's key. Each copy gets a
                    // new Guid and is pointed at the new bundle's key and Id.
                    var data_ProductGroupDesc = context.ProductGroupDesc.AsNoTracking().Where(e => e.ProductGroupKey == data.ProductGroupKey).ToList();

                    foreach (var i in data_ProductGroupDesc)
                    {
                        i.ProductGroupDescKey = 0;
                        i.ProductGroupDescId = Guid.NewGuid();
                        i.ProductGroupId = pId;
                        i.ProductGroupKey = newPro.ProductGroupKey;
                        i.CreatedTime = DateTime.Now;
                        i.LastUpdateTime = DateTime.Now;
                        i.CreatedBy = user.UserInfoId;
                        i.LastUpdateBy = user.UserInfoId;

                    }
                    context.ProductGroupDesc.AddRange(data_ProductGroupDesc);




                    // Item rows are copied the same way as descriptions: new key and Guid, new
                    // parent key and Id, and fresh audit fields.
                    var data_ProductGroupItem = context.ProductGroupItem.AsNoTracking().Where(e => e.ProductGroupKey == data.ProductGroupKey).ToList();
                    foreach (var i in data_ProductGroupItem)
                    {
                        i.ProductGroupItemKey = 0;
                        i.ProductGroupItemId = Guid.NewGuid();
                        i.ProductGroupId = pId;
                        i.ProductGroupKey = newPro.ProductGroupKey;
                        i.CreatedTime = DateTime.Now;
                        i.LastUpdateTime = DateTime.Now;
                        i.CreatedBy = user.UserInfoId;
                        i.LastUpdateBy = user.UserInfoId;

                    }
                    context.ProductGroupItem.AddRange(data_ProductGroupItem);
                    context.SaveChanges();
                    await table.ReloadServerData();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK");
                StateHasChanged();
            }
        }

        /// <summary>
        /// The parameter hides the property of the same name, so this.ClassId is needed to store
        /// the selected class before the reload.
        /// </summary>
        protected void DoChangeState(string ClassId)
        {

            this.ClassId = ClassId;
            table.ReloadServerData();
        }

        protected async Task Delete(ProductGroup data)
        {

            var dialog = _dialogService.Show<DeleteConfirmDialog>(); ;
            // If the confirmation dialog is cancelled, the method returns before anything is
            // deleted.
            var confirm = await dialog.Result;
            if (confirm.Canceled)
            {
                return;
            }
            using (BrabeTiaContext context = new BrabeTiaContext(_dbOptions))
            {
                
                // Each batch Delete from Z.EntityFramework.Plus runs in the database when it is
                // called. Child rows are matched by ProductGroupKey for items and by
                // ProductGroupId for class links, tags, images and descriptions.
                context.ProductGroup.Where(e => e.ProductGroupKey == data.ProductGroupKey).Delete();
                context.ProductGroupItem.Where(e => e.ProductGroupKey == data.ProductGroupKey).Delete();
                context.ProductGroupToClass.Where(e => e.ProductGroupId == data.ProductGroupId).Delete();

                context.ProductGroupToTag.Where(e => e.ProductGroupId == data.ProductGroupId).Delete();

                context.ProductGroupImage.Where(e => e.ProductGroupId == data.ProductGroupId).Delete();

                context.ProductGroupDesc.Where(e => e.ProductGroupId == data.ProductGroupId).Delete();

                context.SaveChanges();
            }
            await table.ReloadServerData();
        }




    }
}
