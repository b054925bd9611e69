/*
 * Backs an admin page that edits one activity, found by the Id parameter, along with its ticket
 * charges and its images. OnInitialized loads the activity, or builds an unsaved one in memory.
 * OnSend and SaveDesc each make sure a database row exists and then update separate sets of
 * columns. The charge and image sections work only after that row exists, because they need its
 * ActivityKey. Tab changes switch a rich-text editor on and off through JavaScript calls, and the
 * shared data field holds what the page shows.
 */
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using BrabeTia.Models.Core;
using Z.EntityFramework.Plus;
using BrabeTia.Shares.Shared;
using BrabeTia.Models.SignUp;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BrabeTia.Models.WebSites;
using BrabeTia.Context;
using BrabeTia.Exts;
using Serilog;
using System.Globalization;

namespace BrabeTia.Admin.Apps.Activity
{
    public class ActivitysDataBase : BaseComponent
    {
        [Parameter]
        public int CurrentPage { get; set; }

        /// <summary>
        /// Guid of the activity being edited; every query in this class filters on it.
        /// </summary>
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;
        [Parameter]
        public int SoryType { get; set; }
        [Parameter]
        public string SortLabel { get; set; } = "";
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>()
       {
       };

        /// <summary>
        /// Bound to the form; replaced by OnInitialized and again by GetDesc, so it holds whichever
        /// copy was loaded last.
        /// </summary>
        protected Models.SignUp.Activity data { get; set; } = new Models.SignUp.Activity();

        /// <summary>
        /// Loads the activity for Id; when none is stored it builds an in-memory one that is not
        /// saved until OnSend or SaveDesc runs.
        /// </summary>
        protected override void OnInitialized()
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                items = _commonService.GetBreadcrumbItem(83);

                data = context.Activity.Where(e => e.ActivityId == Id).FirstOrDefault();

                if (data == null)
                {
                    // Next sort value is the highest SortBy among activities of the current
                    // culture plus 10; with existing 10 and 30 it gives 40, and with none
                    // FirstOrDefault yields 0, so it gives 10.
                    int sortnumber = context.Activity.Where(a => a.LCID == CultureInfo.CurrentCulture.LCID).OrderByDescending(a => a.SortBy).Select(a => a.SortBy).FirstOrDefault() + 10;

                    data = new Models.SignUp.Activity { ActivityId = Id, LCID = CultureInfo.CurrentCulture.LCID, SortBy = sortnumber };
                }
                base.OnInitialized();
            }
        }

        /// <summary>
        /// Saves only the description, which it reads from the editor in the browser rather than
        /// from data.
        /// </summary>
        protected async Task SaveDesc()
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();

                // Inserts a minimal row first so the batch update below has a row to match; SortBy
                // is left out here and set by the update.
                if (context.Activity.Where(e => e.ActivityId == Id).FirstOrDefault() == null)
                {
                    context.Activity.Add(new Models.SignUp.Activity
                    {
                        ActivityId = Id,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LCID = CultureInfo.CurrentCulture.LCID
                    });
                    context.SaveChanges();
                }



                // The editor element id passed here must match the one GetDesc fills, or the wrong
                // content is read.
                var html = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "ActivityDescription");
                // Z.EntityFramework.Plus Update runs as a direct UPDATE statement against the
                // database without loading or tracking the entity, so only the listed columns
                // change.
                context.Activity.Where(e => e.ActivityId == Id).Update(e => new Models.SignUp.Activity
                {
                    ActivityDescription = html,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    SortBy = data.SortBy
                });
                await context.SaveChangesAsync();
                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
        }

        /// <summary>
        /// Saves the basic-detail fields from data, creating the row first if this is a new
        /// activity.
        /// </summary>
        protected async Task OnSend()
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();

                // Same existence check as SaveDesc, so whichever save runs first creates the row.
                if (context.Activity.Where(e => e.ActivityId == Id).FirstOrDefault() == null)
                {
                    context.Activity.Add(new Models.SignUp.Activity
                    {
                        ActivityId = Id,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LCID = CultureInfo.CurrentCulture.LCID
                    });
                    context.SaveChanges();
                }

                // This saves only the basic-detail fields. The description is saved separately by
                // SaveDesc, so neither save overwrites the other's fields.
                context.Activity.Where(e => e.ActivityId == Id).Update(e => new Models.SignUp.Activity
                {
                    ActivityId = Id,
                    ActivityName = data.ActivityName,
                    SortBy = data.SortBy,
                    ActivityPriceDescription = data.ActivityPriceDescription,
                    ActivityShortDescription = data.ActivityShortDescription,
                    ActivityLocationDescription = data.ActivityLocationDescription,
                    ActivityNo = data.ActivityNo,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    ProductionAreaKey = data.ProductionAreaKey
                });
                await context.SaveChangesAsync();
                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
        }



        #region Tab

        protected MudTabs tabs;
        protected MudTabPanel BasicPanel;
        protected MudTabPanel DescPanel;

        /// <summary>
        /// Runs on tab changes; any tab other than the basic one is refused until the activity row
        /// exists.
        /// </summary>
        protected async Task TabChange(int i)
        {
            // Uses the base component's shared _context instead of a fresh one, so this check sees
            // rows committed by the short-lived contexts in the save methods.
            if (_context.Activity.Where(e => e.ActivityId == Id).Any() == false && !tabs.ActivePanel.Equals(BasicPanel))
            {
                await _dialogService.ShowMessageBox("", "請先儲存基本資料再做其他動作", "OK");
                // Returns to the basic tab and exits early, so the editor is neither loaded nor
                // unloaded on this path.
                tabs.ActivatePanel(BasicPanel, false);
                return;
            }
            if (tabs.ActivePanel.Equals(DescPanel))
            {
                await GetDesc();
            }
            else
            {
                // Leaving the description tab tears the editor down so GetDesc can rebuild it
                // cleanly next time.
                await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
            }
        }

        /// <summary>
        /// Reloads the stored row so the editor shows the saved description; any unsaved
        /// basic-field edits in data are replaced by the stored values.
        /// </summary>
        protected async Task GetDesc()
        {
            // TabChange calls this only after confirming the row exists, which keeps data non-null
            // here.
            data = _context.Activity.Where(e => e.ActivityId == Id).AsNoTracking().FirstOrDefault();
            if (string.IsNullOrEmpty(data.ActivityDescription))
                data.ActivityDescription = "";
            // Yields and re-renders so the description panel's markup exists before the editor
            // scripts look for it.
            await Task.Delay(1);
            StateHasChanged();
            // Unloads before loading so repeated visits do not stack editor instances on the same
            // element.
            await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
            await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
            await _jSRuntime.InvokeVoidAsync("TinyMceSetContent", "ActivityDescription", data.ActivityDescription);
        }

        #endregion

        #region 票種

        protected MudTable<ActivityCharge> table;
        protected ActivityCharge selectedData;

        /// <summary>
        /// Lists the charges belonging to this activity, matched through its integer ActivityKey.
        /// </summary>
        protected async Task<TableData<ActivityCharge>> ServerReload(TableState state, CancellationToken token)
        {
            // If the activity is not saved yet, key is the default value, so no charges match and
            // the table is empty.
            var key = _context.Activity.Where(e => e.ActivityId == Id).Select(e => e.ActivityKey).FirstOrDefault();
            return await _context.ActivityCharge.Where(e => e.ActivityKey == key).AsQueryable().ToMudTableDataAsync(state);
        }

        /// <summary>
        /// Deletes the charge row by key in the database, then refreshes the table without awaiting
        /// the reload.
        /// </summary>
        protected void Delete(ActivityCharge data)
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                context.ActivityCharge.Where(e => e.ActivityChargeKey == data.ActivityChargeKey).Delete();
                context.SaveChanges();
            }
            table.ReloadServerData();
        }

        /// <summary>
        /// Writes the edited name and amount of the selected charge, matched by its Guid, and then
        /// reloads the table.
        /// </summary>
        protected async Task SaveOne(MouseEventArgs mouseEventArgs)
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                var user = _userService.getCurrentUser();


                context.ActivityCharge.Where(e => e.ActivityChargeId == selectedData.ActivityChargeId).Update(e => new ActivityCharge
                {
                    ActivityChargeName = selectedData.ActivityChargeName,
                    ActivityChargeAmount = selectedData.ActivityChargeAmount,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now
                });
                await context.SaveChangesAsync();
            }
            await table.ReloadServerData();
        }

        /// <summary>
        /// Adds a blank charge at the end of the list; its name and amount are filled in later
        /// through SaveOne.
        /// </summary>
        public async Task AddItem()
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                var orgData = context.Activity.Where(e => e.ActivityId == Id).FirstOrDefault();
                // Charges need the parent's ActivityKey, so nothing is added until the activity
                // has been saved.
                if (orgData == null)
                {
                    await _dialogService.ShowMessageBox("", "請先儲存後再加入項目", "OK");
                    return;
                }
                // New sort value is the current highest plus 10 within this activity's charges;
                // existing 10 and 20 give 30, and none gives 10.
                var sortBy = context.ActivityCharge.Where(e => e.ActivityKey == orgData.ActivityKey).OrderByDescending(e => e.SortBy).Select(e => e.SortBy).FirstOrDefault() + 10;
                UserInfo user = _userService.getCurrentUser();
                context.ActivityCharge.Add(new ActivityCharge
                {
                    ActivityKey = orgData.ActivityKey,
                    ActivityChargeId = Guid.NewGuid(),
                    CreatedBy = user.UserInfoId,
                    CreatedTime = DateTime.Now,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    SortBy = sortBy
                });
                context.SaveChanges();
                await table.ReloadServerData();
            }
        }

        #endregion

        #region 圖片
        /// <summary>
        /// Selects which image category the image table shows and which category OpenImageDiag adds
        /// to.
        /// </summary>
        protected int ImageType;
        protected MudTable<ActivityImage> imgtable;
        protected ActivityImage selectedImgData;

        /// <summary>
        /// Joins each activity image to its file record and copies the file's display fields into
        /// ActivityImage objects for the table.
        /// </summary>
        protected async Task<TableData<ActivityImage>> ImageServerReload(TableState state, CancellationToken token)
        {

            // This is an inner join, so an image whose file row is missing is not listed.
            var result = await (from e in _context.ActivityImage.Where(e => e.ImageType == ImageType)
                                join a in _context.ResourceImagesFiles on e.ResourceImagesFilesId equals a.ResourceImagesFilesId
                                where e.ActivityId == Id
                                orderby e.SortBy
                                select new ActivityImage
                                {
                                    SortBy=e.SortBy,
                                    Alt=a.Alt,
                                    Height=a.Height,
                                    LoadPath=a.LoadPath,
                                    ResourceImagesFilesId=e.ResourceImagesFilesId,
                                    Title=a.Title,
                                    Width=a.Width,
                                    Extenstion=a.Extenstion,
                                    PureFileName=a.PureFileName,
                                    PureLoadPath=a.PureLoadPath,
                                    IsMain=e.IsMain,
                                    ActivityId=e.ActivityId,
                                    ActivityKey=e.ActivityKey,
                                    ActivityImageId=e.ActivityImageId,
                                    ActivityImageKey=e.ActivityImageKey,
                                    ImageType=e.ImageType

                                }).AsQueryable().ToMudTableDataAsync(state);

            return result;
        }

        /// <summary>
        /// ImageType is set before the reload because ImageServerReload reads it to filter.
        /// </summary>
        protected void ImageTypeChanged(int dataType)
        {
            ImageType = dataType;
            imgtable.ReloadServerData();
        }

        /// <summary>
        /// Lets the user pick one image file and links it to this activity under the current
        /// ImageType.
        /// </summary>
        protected async Task OpenImageDiag()
        {
            var parameters = new DialogParameters();
            parameters["FileType"] = "image";
            parameters["FromType"] = 7;
            parameters["IsMultiSelect"] = false;
            var dialog = await _dialogService.Show<FileDialog>("選擇圖片", parameters
                , new DialogOptions() { CloseButton = true }).Result;
            if (!dialog.Canceled)
            {
                // The dialog returns a Folders object whose FolderId is stored as the image's file
                // id.
                Folders? folder = dialog.Data as Folders;

                using (var context = new BrabeTiaContext(_dbOptions))
                {
                    var key = await _context.Activity.Where(e => e.ActivityId == Id).Select(e => e.ActivityKey).FirstOrDefaultAsync();
                    // A key of 0 means no activity row was found, so the image would have no
                    // parent.
                    if (key == 0)
                    {
                        await _dialogService.ShowMessageBox("", "請先儲存後再加入項目", "OK");
                        return;
                    }
                    // Each activity keeps at most one image per type; the user must delete the
                    // existing one before adding another.
                    if (_context.ActivityImage.Where(e => e.ActivityId == Id && e.ImageType == ImageType).Any())
                    {
                        await _dialogService.ShowMessageBox("", "只可以加入一張圖，請刪除後再加入。", "OK");
                        return;
                    }
                    context.ActivityImage.Add(new ActivityImage
                    {
                        ResourceImagesFilesId = folder.FolderId,
                        ActivityId = Id,
                        ActivityImageId = Guid.NewGuid(),
                        ActivityKey = key,
                        ImageType = ImageType,
                        SortBy=10,
                        IsMain=true
                    });
                    await context.SaveChangesAsync();
                }
            }
            // Reached on cancel or after a save, but not after either warning above, which return
            // early.
            await imgtable.ReloadServerData();
        }


        /// <summary>
        /// Saves edits to the selected image in two tables: sort and main flag on the link row,
        /// title and alt on the file row.
        /// </summary>
        protected async Task SaveImage(MouseEventArgs mouseEventArgs)
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                var user = _userService.getCurrentUser();

                context.ActivityImage.Where(e => e.ActivityImageKey == selectedImgData.ActivityImageKey).Update(e => new ActivityImage
                {
                    IsMain=selectedImgData.IsMain,
                    SortBy=selectedImgData.SortBy,
                });

                // Title and Alt live on the shared file row, so this edit shows wherever that file
                // row is joined, not only for this activity.
                context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == selectedImgData.ResourceImagesFilesId).Update(e => new ResourceImagesFiles
                {
                    Title=selectedImgData.Title,
                    Alt=selectedImgData.Alt,
                });

                await context.SaveChangesAsync();
            }
            await imgtable.ReloadServerData();
        }
        /// <summary>
        /// Removes only the link between the activity and the image; the file record itself is left
        /// in place.
        /// </summary>
        protected void DeleteImage(ActivityImage imgdata)
        {

            try
            {
                using (var context = new BrabeTiaContext(_dbOptions))
                {
                    context.ActivityImage.Where(e => e.ActivityImageKey == imgdata.ActivityImageKey).Delete();
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; no message box is shown for this delete.
                Log.Error(ex, "");
            }
            finally
            {
                // Placed in finally so the table refreshes whether or not the delete succeeded.
                imgtable.ReloadServerData();
            }

        }
        #endregion
    }
}
