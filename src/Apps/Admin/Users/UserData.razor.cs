/*
 * Admin page for one account, reached by its Guid. It loads the account, its contact row, any LINE
 * link and the program list into fields the page shows, and each action then saves separately.
 * Save creates the account through Identity when no row has the route Id; otherwise it resets the
 * password if one was typed. Both paths then batch-update the shared profile fields. Permission
 * switches, contact data and the icon upload each open a short-lived context from the factory and
 * write only their own rows, and any failure is logged and shown as one generic dialog.
 */
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Core;
using BrabeTia.Shares.Shared;
using Line.Messaging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Serilog;
using System.Collections.Generic;
using Z.EntityFramework.Plus;
using Program = BrabeTia.Models.Core.Program;
using UserDataModel = BrabeTia.Models.Core.UserData;

namespace BrabeTia.Admin.Apps.Admin.Users;

[Route("/users/data/{Id:guid}")]
[Authorize(Roles = "Admin")]
[Layout(typeof(MainLayout))]
public partial class UserData : ComponentBase
{
    #region Interfaces
    [Inject] SettingService _settingService { get; set; } = default!;
    [Inject] UserService _userService { get; set; } = default!;
    [Inject] CommonService _commonService { get; set; } = default!;
    
    [Inject] IWebHostEnvironment _webHostEnvironment { get; set; } = default!;

    [Inject] UserManager<UserInfo> _userManager { get; set; } = default!;

    [Inject] IDialogService dialogService { get; set; } = default!;

    [Inject] IDbContextFactory<BrabeTiaContext> _factory { get; set; } = default!;

    /// <summary>
    /// The page's own scoped context, used by Save for the existence and duplicate checks, for
    /// reloading the account and for the role lookup. The other methods open their own contexts
    /// from _factory.
    /// </summary>
    [Inject] BrabeTiaContext _context { get; set; } = default!;

    [Inject] NavigationManager _navigation { get; set; } = default!;
    #endregion

    /// <summary>
    /// Route key of the account. If no UserInfo row has this UserInfoId, Save treats the page as a
    /// new account and gives the created row this same Id, so reopening the route finds it.
    /// </summary>
    [Parameter] public Guid Id { get; set; } = Guid.Empty;

    /// <summary>
    /// Null when the account has no link with a non-empty LineUserId; SendMessage reads LineUserId
    /// from it.
    /// </summary>
    private UserLinkLine? userLinkLine { get; set; } 

    public Position Position { get; set; } = Position.Left;
    #region 類別宣告

    private bool success;
    private bool success2;

    private MudForm form = new();
    private string[] errors = Array.Empty<string>();

    private MudForm form2 = new();
    private string[] errors2 = Array.Empty<string>();


    private UserInfo data { get; set; } = new UserInfo();
    private UserDataModel userdata { get; set; } = new UserDataModel();

    /// <summary>
    /// Typed password. It is required when creating an account; for an existing account, leaving it
    /// empty means the stored password is not touched.
    /// </summary>
    private string Password { get; set; } = "";

    private List<Program> programs { get; set; } = new();
    /// <summary>
    /// topRights holds the rows for programs whose PProgramId is 0, and subRights is refilled by
    /// ProgramClick for the chosen parent.
    /// </summary>
    private List<UserRight> topRights { get; set; } = new();
    private List<UserRight> subRights { get; set; } = new();

    private IList<IBrowserFile> files = new List<IBrowserFile>();

    /// <summary>
    /// Text that SendMessage pushes as typed.
    /// </summary>
    protected string Message { get; set; } = "";

    private List<BreadcrumbItem> items = new();
    #endregion
    /// <summary>
    /// Loads the account of the route Id (a new Id opens blank), its contact data, its LINE link
    /// and its rights on the top-level programs.
    /// </summary>
    protected override void OnInitialized()
    {
        items = _commonService.GetBreadcrumbItem(51);
        using (var context = _factory.CreateDbContext())
        {
            // These are no-tracking loads, so edits to data and userdata stay in memory until Save
            // or SaveContact writes them. A missing row yields an empty object, so the fields show
            // defaults.
            data = context.UserInfo.AsNoTracking().FirstOrDefault(e => e.UserInfoId == Id) ?? new UserInfo();
            userdata = context.UserData.AsNoTracking().FirstOrDefault(e => e.UserId == Id) ?? new UserDataModel();
            userLinkLine = context.UserLinkLine.AsNoTracking().FirstOrDefault(e => e.UserId == Id && e.LineUserId != null && e.LineUserId != "");
            programs = context.Program.AsNoTracking().OrderBy(e => e.SortBy).ToList();
        }
        // Must follow the program load, because GetRights filters the in-memory programs list.
        topRights = GetRights(0);
    }

    /// <summary>
    /// The account's rights on the programs under parentId; a program without a UserRight row
    /// shows both switches off.
    /// </summary>
    private List<UserRight> GetRights(int parentId)
    {
        using (var context = _factory.CreateDbContext())
        {
            // All of the account's rights are read once and matched in memory. If a program has
            // several matching rows, the first one found is used.
            var rights = context.UserRight.AsNoTracking().Where(e => e.UserId == Id).ToList();
            // Say program A has PProgramId 0 and program B has A's ProgramId as its parent. Then
            // GetRights(0) returns one row for A, and ProgramClick with A's id returns one row for
            // B. A program with no stored right gets a fresh unsaved UserRight with both flags at
            // their defaults.
            return programs.Where(e => e.PProgramId == parentId).Select(e =>
            {
                var right = rights.FirstOrDefault(r => r.ItemId == e.ProgramId) ?? new UserRight { UserId = Id, ItemId = e.ProgramId };
                right.ItemName = e.ProgramName;
                return right;
            }).ToList();
        }
    }

    /// <summary>Lists the sub-programs of the clicked top-level program.</summary>
    private void ProgramClick(int itemId)
    {
        subRights = GetRights(itemId);
    }

    /// <summary>
    /// Stores one switch of the permission tab (type 1 可用, 2 可編輯) in the account's UserRight row,
    /// created on first use. The click arrives before the switch moves its bound value, so the new
    /// value is the opposite of the one the item still holds.
    /// </summary>
    private async Task swChange(UserRight item, int type)
    {
        try
        {
            using (var context = _factory.CreateDbContext())
            {
                // A tracked query, unlike the loads in OnInitialized, so the flag change below is
                // picked up by SaveChanges.
                var right = context.UserRight.FirstOrDefault(e => e.UserId == Id && e.ItemId == item.ItemId);
                if (right == null)
                {
                    right = new UserRight { UserId = Id, ItemId = item.ItemId };
                    context.UserRight.Add(right);
                }
                if (type == 1)
                    right.IsEnter = !item.IsEnter;
                else
                    right.IsEdit = !item.IsEdit;
                // Inserts the new row or updates the one flag; the other flag of a newly created
                // row keeps its default.
                context.SaveChanges();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            await dialogService.ShowMessageBox("失敗", "異動失敗", "OK",
                            null, null, new DialogOptions { NoHeader = true });
        }
    }

    protected async Task Save()
    {
        try
        {
            // The signed-in admin, recorded as creator and last updater.
            var user = _userService.getCurrentUser();

            // Create-or-update choice: if no row carries the route Id yet, this is a new account.
            if (_context.UserInfo.Where(e => e.UserInfoId == Id).Count() == 0)
            {
                // Checks stop at the first failure, each with its own dialog, in this order:
                // account name present, e-mail present, e-mail containing '@' (so "a@b" passes),
                // password present, then account name and e-mail not used by any existing row.
                if (string.IsNullOrEmpty(data.UserName))
                {
                    await dialogService.ShowMessageBox("錯誤", "新建立人員請輸入帳號", "OK",
                                null, null, new DialogOptions { NoHeader = true });
                    return;
                }

                if (string.IsNullOrEmpty(data.Email))
                {
                    await dialogService.ShowMessageBox("錯誤", "新建立人員請輸入Email", "OK",
                                null, null, new DialogOptions { NoHeader = true });
                    return;
                }

                if (data.Email.IndexOf("@") < 0)
                {
                    await dialogService.ShowMessageBox("錯誤", "Email格式錯誤", "OK",
                                null, null, new DialogOptions { NoHeader = true });
                    return;
                }

                if(string.IsNullOrEmpty(this.Password))
                {
                    await dialogService.ShowMessageBox("錯誤", "新建立人員請輸入密碼!", "OK",
                                null, null, new DialogOptions { NoHeader = true });
                    return;
                }

                if (_context.UserInfo.Where(e => e.UserName == data.UserName).Count() > 0)
                {
                    await dialogService.ShowMessageBox("錯誤", "帳號不能重複!", "OK",
                                null, null, new DialogOptions { NoHeader = true });
                    return;
                }

                if (_context.UserInfo.Where(e => e.Email == data.Email).Count() > 0)
                {
                    await dialogService.ShowMessageBox("錯誤", "Email不能重複!", "OK",
                                null, null, new DialogOptions { NoHeader = true });
                    return;
                }

                // Only these fields go through CreateAsync. UserNo is first written, and CanLogin
                // is overwritten with the typed value, by the batch update after this branch.
                UserInfo newUser = new UserInfo();
                newUser.Email = data.Email;
                newUser.EmailConfirmed = true;
                newUser.UserName = data.UserName;
                newUser.LockoutEnabled = false;

                newUser.EmpName = this.data.EmpName;
                // Keyed by the route Id so that the batch update below and later visits find this
                // row.
                newUser.UserInfoId = this.Id;
                newUser.CanLogin = true;
                newUser.UserType = 0;
                newUser.CreatedBy = user.UserInfoId;
                newUser.CreatedTime = DateTime.Now;
                newUser.LastUpdateTime = DateTime.Now;
                newUser.LastUpdateBy = user.UserInfoId;

                // If creation is rejected, for example by password rules, Identity's reasons are
                // shown and nothing is saved.
                var result = await this._userManager.CreateAsync(newUser, this.Password);
                if (!result.Succeeded)
                {
                    await dialogService.ShowMessageBox("錯誤", string.Join(" ", result.Errors.Select(e => e.Description)), "OK",
                                null, null, new DialogOptions { NoHeader = true });
                    return;
                }
                // The account and e-mail fields lock once the account exists. They read the loaded
                // row rather than the page's context, which UserManager may be using meanwhile.
                data.Id = newUser.Id;

           
                // The role is added to the row found by account name; if none is found, the
                // account stays without the Admin role.
                var savedUser = _context.UserInfo.Where(e => e.UserName == data.UserName).FirstOrDefault();
                if (savedUser != null)
                     await _userManager.AddToRoleAsync(savedUser, "Admin");
            }
            else
            {
                // For an existing account, a blank password skips the reset.
                if (!string.IsNullOrEmpty(this.Password))
                {
                    // Identity's reset runs the password validators and renews the security
                    // stamp, so older sign-ins lapse; a refused password shows Identity's reasons
                    // and nothing is saved.
                    var account = await this._userManager.FindByIdAsync(this.data.Id.ToString());
                    // The page's context may still track the account from an earlier save; it is
                    // reloaded so the reset does not write back older fields.
                    await _context.Entry(account).ReloadAsync();
                    // The token is generated and spent at once, letting an admin set a new
                    // password without knowing the old one.
                    var token = await this._userManager.GeneratePasswordResetTokenAsync(account);
                    var result = await this._userManager.ResetPasswordAsync(account, token, this.Password);
                    if (!result.Succeeded)
                    {
                        await dialogService.ShowMessageBox("錯誤", string.Join(" ", result.Errors.Select(e => e.Description)), "OK",
                                    null, null, new DialogOptions { NoHeader = true });
                        return;
                    }
                }
            }

            // Runs for both new and existing accounts. Z.EntityFramework.Plus's Update sends one
            // UPDATE filtered on UserInfoId without loading or tracking the row, so _context's
            // entries are not changed by it.
            using (var context = _factory.CreateDbContext())
            {
                context.UserInfo.Where(e => e.UserInfoId == Id)
                    .Update(e => new UserInfo()
                    {
                        EmpName = this.data.EmpName,
                        UserNo = data.UserNo,
                        Email = data.Email,
                        CanLogin = this.data.CanLogin,
                        LastUpdateTime = DateTime.Now,
                        LastUpdateBy = user.UserInfoId
                    });

                context.SaveChanges();
            }

            await dialogService.ShowMessageBox("完成", "已儲存!", "OK",
                            null, null, new DialogOptions { NoHeader = true });
            this.StateHasChanged();
        }
        catch (Exception ex)
        {
            // Any exception from the checks, the Identity calls or the batch update ends here. If
            // the failure came after CreateAsync succeeded, the new account already exists.
            Log.Error(ex, "");

            await dialogService.ShowMessageBox("失敗", "異動失敗", "OK",
                            null, null, new DialogOptions { NoHeader = true });
            this.StateHasChanged();
        }
    }

    private async Task SaveContact()
    {
        try
        {
            using (var context = _factory.CreateDbContext())
            {
                // The batch update only changes existing rows, so a first save inserts an empty
                // UserData row for the account and commits it before updating.
                if (context.UserData.Where(e => e.UserId == Id).FirstOrDefault() == null)
                {
                    context.UserData.Add(new UserDataModel { UserId = this.Id });
                    context.SaveChanges();
                }

                // Only Address and Phone are written; other UserData columns, such as the icon
                // file name, keep their stored values.
                context.UserData.Where(e => e.UserId == Id)
                .Update(e => new UserDataModel()
                {
                    Address = this.userdata.Address,                    
                    Phone = this.userdata.Phone
                });

                context.SaveChanges();
            }

            await dialogService.ShowMessageBox("完成", "已儲存!", "OK",
                            null, null, new DialogOptions { NoHeader = true });
            this.StateHasChanged();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");

            await dialogService.ShowMessageBox("失敗", "異動失敗", "OK",
                            null, null, new DialogOptions { NoHeader = true });
            this.StateHasChanged();
        }
    }

    private async Task UploadFiles(InputFileChangeEventArgs e)
    {
        try
        {
            // GetMultipleFiles throws when more than 10 files are picked, which goes to the catch
            // before anything is written.
            foreach (var item in e.GetMultipleFiles(10))
            {
                var fileInfo = new FileInfo(item.Name);
                // The stored name is the account Id plus the uploaded extension, so photo.png
                // becomes "<Id>.png". A later upload with the same extension replaces the earlier
                // file, and with several files the last one's name is what UserIconFileName keeps.
                var trustedFileNameForFileStorage = Id.ToString() + fileInfo.Extension;
                var path = Path.Combine(_webHostEnvironment.WebRootPath, "uploads/users", trustedFileNameForFileStorage);

                // OpenReadStream throws for a file over MaxUploadSize; it is opened before the
                // stored file, so a refused upload leaves that file as it was.
                using var readStream = item.OpenReadStream(Constants.MaxUploadSize);
                using Stream fileStream = new FileStream(path, FileMode.Create);
                // FileMode.Create truncates any existing file of that name before the copy starts.
                await readStream.CopyToAsync(fileStream);

                using (var context = _factory.CreateDbContext())
                {
                    // Same insert-then-update pattern as SaveContact, but writing only
                    // UserIconFileName.
                    if (context.UserData.Where(e => e.UserId == Id).FirstOrDefault() == null)
                    {
                        context.UserData.Add(new UserDataModel { UserId = this.Id });
                        context.SaveChanges();
                    }

                    context.UserData.Where(e => e.UserId == Id)
                    .Update(e => new UserDataModel()
                    {
                        UserIconFileName = trustedFileNameForFileStorage
                    });

                    context.SaveChanges();
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");

            await dialogService.ShowMessageBox("失敗", "異動失敗", "OK",
                            null, null, new DialogOptions { NoHeader = true });
        }
    }

    /// <summary>
    /// Pushes the typed message to the linked chat account with the configured channel token. The
    /// tab that calls this is only shown when userLinkLine is not null; a failed push is logged
    /// and reported to the user.
    /// </summary>
    protected async Task SendMessage()
    {
        try
        {
            // A new client is built for each send, using the token the settings service returns at
            // that moment.
            var messagingClient = new LineMessagingClient(_settingService.GetLineSetting().Token);
            // The message goes to the linked LineUserId exactly as typed and is not cleared after
            // a successful push.
            await messagingClient.PushMessageAsync(userLinkLine.LineUserId, Message);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            await dialogService.ShowMessageBox("失敗", "異動失敗", "OK",
                            null, null, new DialogOptions { NoHeader = true });
        }
    }
}
