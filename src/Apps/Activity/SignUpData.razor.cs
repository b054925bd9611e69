/*
 * Backs an admin page that edits one sign-up, chosen by the route Id, and its participant rows.
 * OnInitialized loads the sign-up into data, or builds an unsaved one. OnSend inserts the row if
 * needed and then writes the form fields to it, and AddItem refuses to add participants until that
 * row exists. Participant rows are added, edited and deleted straight in the database. After each
 * change the table is reloaded through ServerReload, and ReCount rewrites the session's
 * participant total.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.SignUp;
using BrabeTia.Exts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MudBlazor;
using Serilog;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Activity
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(Shares.Shared.MainLayout))]
    [Route("/signup/data/{Id:guid}")]
    [Route("/signup/data/{Id:guid}/{CurrentPage:int}")]
    [Route("/signup/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
    [Route("/signup/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]

    public partial class SignUpData : BaseComponent
    {
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;
        [Parameter]
        public int CurrentPage { get; set; }
        [Parameter]
        public int SoryType { get; set; }
        [Parameter]
        public string SortLabel { get; set; } = "";

        /// <summary>
        /// Breadcrumb trail for the page, filled once in OnInitialized.
        /// </summary>
        List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        protected override void OnInitialized()
        {
            using var context = _dbContextFactory.CreateDbContext();

            items = _commonService.GetBreadcrumbItem(83);

            // When no row has this Id yet, a fresh record is built in memory only. Nothing is
            // written here; the row first reaches the database in OnSend.
            data = context.SignUp.Where(e => e.SignUpId == Id).FirstOrDefault();

            if (data == null)
            {
                UserInfo user = _userService.getCurrentUser();

                data = new BrabeTia.Models.SignUp.SignUp()
                {
                    SignUpId = Id,
                    CreatedBy = user.UserInfoId,
                    CreatedTime = DateTime.Now
                };
            }

            base.OnInitialized();
        }
        /// <summary>
        /// The form's model. After a successful OnSend it is replaced by an untracked copy read
        /// back from the database, so the form shows what was stored.
        /// </summary>
        protected BrabeTia.Models.SignUp.SignUp data { get; set; } = new BrabeTia.Models.SignUp.SignUp();

        private MudForm form;
        private string[] errors = { };
        private bool success;

        /// <summary>
        /// Saves the basic sign-up fields. Any exception is logged and reported with a failure
        /// dialog, so partial work stays as it was written.
        /// </summary>
        private async Task OnSend()
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                UserInfo user = _userService.getCurrentUser();

                // The insert comes first so that the batch update below has a row to match.
                // Without it, a new sign-up would update zero rows.
                if (context.SignUp.Where(e => e.SignUpId == Id).FirstOrDefault() == null)
                {
                    context.SignUp.Add(new BrabeTia.Models.SignUp.SignUp()
                    {
                        SignUpId = Id,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now
                    });

                    context.SaveChanges();
                }

                // ActivityKey is derived from the chosen session rather than taken from the form.
                // With ActivitySettingKey 0 it stays 0. With a key that matches no
                // ActivitySetting, FirstOrDefault also yields 0.
                int activityKey = 0;
                if (data.ActivitySettingKey != 0)
                    activityKey = context.ActivitySetting.Where(e => e.ActivitySettingKey == data.ActivitySettingKey).Select(e => e.ActivityKey).FirstOrDefault();

                // The Z.EntityFramework.Plus batch Update runs as a single statement against the
                // database. It sets only the listed columns, so CreatedBy and CreatedTime keep
                // their insert values.
                context.SignUp.Where(e => e.SignUpId == Id).Update(e => new BrabeTia.Models.SignUp.SignUp
                {
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,

                    SignUpId = Id,
                    ContactName = data.ContactName,
                    Phone = data.Phone,
                    EMail = data.EMail,
                    Address = data.Address,
                    ActivitySettingKey = data.ActivitySettingKey,
                    ActivityKey = activityKey,
                });

                context.SaveChanges();

                await _dialogService.ShowMessageBox(
                    "",
                    "完成",
                    yesText: "OK", cancelText: null);

                data = context.SignUp.AsNoTracking().Where(e => e.SignUpId == Id).FirstOrDefault();

            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox(
                    "",
                    "失敗",
                    yesText: "OK", cancelText: null);
            }
        }
        protected async Task TabChange(int i)
        {
        }

        /// <summary>
        /// Reference to the participant table, used after every add, edit or delete to fetch its
        /// rows again.
        /// </summary>
        protected MudTable<SignUpDetail> table;
        /// <summary>
        /// The row being edited. SaveOne reads it, so it must be set before SaveOne runs.
        /// </summary>
        protected SignUpDetail selectedData;

        /// <summary>
        /// Removes one participant by its key, then refreshes the table and the session count. The
        /// reload is started but not awaited.
        /// </summary>
        protected void Delete(SignUpDetail data)
        {
            using var context = new BrabeTiaContext(_dbOptions);
            context.SignUpDetail.Where(e => e.SignUpDetailKey == data.SignUpDetailKey).Delete();
            context.SaveChanges();

            table.ReloadServerData();
            ReCount();
        }

        /// <summary>
        /// Writes the edited fields of selectedData back by matching its SignUpDetailId. Columns
        /// not listed, such as SignUpId and ActivitySettingKey, are left unchanged.
        /// </summary>
        private async Task SaveOne(MouseEventArgs mouseEventArgs)
        {
            using var context = new BrabeTiaContext(_dbOptions);

            UserInfo user = _userService.getCurrentUser();

            context.SignUpDetail.Where(e => e.SignUpDetailId == selectedData.SignUpDetailId).Update(e => new SignUpDetail
            {
                LastUpdateBy = user.UserInfoId,
                LastUpdateTime = DateTime.Now,

                SignUpName = selectedData.SignUpName,
                SignUpPhone = selectedData.SignUpPhone,
                SignUpContent = selectedData.SignUpContent,

                ActivityChargeKey = selectedData.ActivityChargeKey,

                SignUpPid = selectedData.SignUpPid,
                BirthDay = selectedData.BirthDay,
            });

            await context.SaveChangesAsync();
            await table.ReloadServerData();
            ReCount();
        }
        public async Task AddItem()
        {
            using var context = _dbContextFactory.CreateDbContext();

            UserInfo user = _userService.getCurrentUser();
            // This is null until the basic data has been saved once through OnSend. In that case
            // the user is told to save first.
            var signup = context.SignUp.Where(e => e.SignUpId == Id).FirstOrDefault();
            if (signup == null)
            {
                await _dialogService.ShowMessageBox("", "請先儲存後再加入項目", "OK");
                return;
            }

            // The default charge is the lowest SortBy charge of the activity. If the activity has
            // no charges, ActivityChargeKey is 0.
            var charge = context.ActivityCharge.Where(e => e.ActivityKey == data.ActivityKey).OrderBy(e => e.SortBy).FirstOrDefault();

            SignUpDetail d = new SignUpDetail
            {
                CreatedBy = user.UserInfoId,
                CreatedTime = DateTime.Now,

                LastUpdateBy = user.UserInfoId,
                LastUpdateTime = DateTime.Now,

                SignUpId = Id,
                SignUpDetailId = Guid.NewGuid(),

                SignUpKey = signup.SignUpKey,

                ActivitySettingKey = data.ActivitySettingKey,
                ActivityChargeKey = charge != null ? charge.ActivityChargeKey : 0
            };

            context.SignUpDetail.Add(d);
            context.SaveChanges();

            await table.ReloadServerData();
            ReCount();

        }

        public SignUpData()
        {

        }

        /// <summary>The participants of this sign-up, each with its charge type's name.</summary>
        protected async Task<TableData<SignUpDetail>> ServerReload(TableState state, CancellationToken token)
        {
            // Ordering by SignUpDetailKey keeps the rows of each page in insertion order. This
            // query uses the shared _context, not a new one from the factory.
            var result = await _context.SignUpDetail.AsNoTracking().Where(e => e.SignUpId == Id).OrderBy(e => e.SignUpDetailKey).ToMudTableDataAsync(state);
            var charges = _optionsService.GetCharges(data.ActivityKey).ToList();
            foreach (var item in result.Items)
            {
                // A row whose charge key is not among the activity's charges gets a null name.
                item.ChargeTypeName = charges.FirstOrDefault(e => e.ActivityChargeKey == item.ActivityChargeKey)?.ActivityChargeName;
            }
            return result;
        }

        /// <summary>Stores on the session how many participants are signed up for it.</summary>
        protected void ReCount()
        {
            using var context = _dbContextFactory.CreateDbContext();
            // Counts every participant row tagged with this session key, across all sign-ups, not
            // only this one. The batch Update then writes the total at once, without SaveChanges.
            int count = context.SignUpDetail.Where(e => e.ActivitySettingKey == data.ActivitySettingKey).Count();
            context.ActivitySetting.Where(e => e.ActivitySettingKey == data.ActivitySettingKey).Update(e => new ActivitySetting { SignUpCount = count });
        }


    }




}
