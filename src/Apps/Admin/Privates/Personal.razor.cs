/*
 * Renders an Admin-only account page, built in code rather than markup, with two tabs: one shows
 * the signed-in user's avatar and editable profile fields, the other takes a new password twice.
 * The page loads the current user once from UserService into nowUser and binds the text fields
 * straight to its properties and to Password1/Password2. Each button handler writes through its
 * own path: profile fields and the icon file name go through batch SQL updates on short-lived
 * contexts from the factory, and the password goes through UserManager. After a successful write
 * the handler reloads nowUser from UserService and calls StateHasChanged so the page shows stored
 * values. Every handler catches its exceptions, logs them with Serilog and shows a failure dialog.
 */
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Service.Core;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Serilog;
using SkiaSharp;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Admin.Privates {

    /// <summary>
    /// Only accounts in the Admin role reach this route; MainLayout wraps the page, and the
    /// breadcrumbs lead to the home page and back to this page.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Route("/personal/data")]
    [Layout(typeof(MainLayout))]
    public class Personal : ComponentBase{
        [Inject]
        UserManager<UserInfo> _userManager { get; set; }
        [Inject]
        UserService _userService { get; set; }

        [Inject]
        IWebHostEnvironment _webHostEnvironment { get; set; }
        [Inject]
        IDialogService dialogService { get; set; }

        /// <summary>
        /// The factory hands out a fresh context for each save or upload, while the injected
        /// _context below is only used to reload the entity UserManager returns in ChangePassword.
        /// </summary>
        [Inject]
        IDbContextFactory<BrabeTiaContext> _factory { get; set; }
        [Inject]
        BrabeTiaContext _context { get; set; }

        [Inject]
        NavigationManager _navigation { get; set; }

        public string AvatarIcon { get; set; }
        public Color AvatarButtonColor { get; set; } = Color.Error;
        /// <summary>
        /// Starts as an empty UserInfo so that the first render, which Blazor runs before the await
        /// in OnInitializedAsync finishes, reads blank fields rather than null.
        /// </summary>
        private UserInfo nowUser { get; set; }=new UserInfo();
        /// <summary>
        /// Hold the two password entries between keystrokes; ChangePassword compares them and never
        /// clears them afterwards.
        /// </summary>
        string Password1 = "";
        string Password2 = "";

        List<BreadcrumbItem> items = new List<BreadcrumbItem>()
        {
           new BreadcrumbItem("首頁", "/"),
           new BreadcrumbItem("帳號", "/personal/data"),

        };

        /// <summary>
        /// The tree holds the breadcrumb header, a title and a tab set whose two panels are filled
        /// by BuildProfileTab and BuildPasswordTab. Sequence numbers are fixed per call site as
        /// Blazor's diffing expects, and each nested RenderFragment starts its own numbering at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(4, "Class", "mt-4");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(container => {
                container.OpenComponent<MudText>(0);
                container.AddAttribute(1, "Typo", Typo.h5);
                container.AddAttribute(2, "Color", Color.Primary);
                container.AddAttribute(3, "Class", "mb-4");
                container.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, "個人資料")));
                container.CloseComponent();
                container.OpenComponent<MudTabs>(5);
                container.AddAttribute(6, "Elevation", 25);
                container.AddAttribute(7, "Color", Color.Transparent);
                container.AddAttribute(8, "Rounded", true);
                container.AddAttribute(9, "PanelClass", "mt-6");
                container.AddAttribute(10, "ChildContent", (RenderFragment)(tabs => {
                    AddTabPanel(tabs, "基本資料", BuildProfileTab);
                    AddTabPanel(tabs, "修改密碼", BuildPasswordTab);
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildProfileTab(RenderTreeBuilder builder) {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid => {
                // On MudBlazor's 12-column grid the photo card spans 12/4/3 and the profile card
                // spans 12/8/9, so from sm up the two share one row (4+8, 3+9) and on extra-small
                // screens they stack.
                AddItem(grid, 12, 4, 3, item => AddCard(item, "照片", BuildAvatarContent, "d-flex justify-center", actions => {
                    actions.OpenComponent<MudButton>(0);
                    // The delete button is rendered whether or not a picture is set.
                    actions.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeletePicture));
                    actions.AddAttribute(2, "Color", AvatarButtonColor);
                    actions.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "刪除照片")));
                    actions.CloseComponent();
                }));
                AddItem(grid, 12, 8, 9, item => AddCard(item, "個人資料", BuildProfileFields, "pb-4 pl-4", actions => AddSaveButton(actions, "更新", SaveChanges)));
            }));
            builder.CloseComponent();
        }

        private void BuildPasswordTab(RenderTreeBuilder builder) {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid => {
                AddItem(grid, 12, 12, 12, item => AddCard(item, "個人資料", BuildPasswordFields, "pb-4 pl-4", actions => AddSaveButton(actions, "修改密碼", ChangePassword)));
            }));
            builder.CloseComponent();
        }

        private void BuildAvatarContent(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-center mb-4");
            // With no icon path, the avatar is a camera button rendered as a label for the hidden
            // InputFile with id fileInput, so clicking it opens the browser's file picker and the
            // chosen file goes to UploadFiles. While a path is set, the image is shown instead and
            // no upload control is rendered.
            if (string.IsNullOrEmpty(nowUser.UserIconPath)) {
                builder.OpenComponent<MudAvatar>(2);
                builder.AddAttribute(4, "Style", "height:100px; width:100px;");
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(avatar => {
                    avatar.OpenComponent<MudIconButton>(0);
                    avatar.AddAttribute(1, "HtmlTag", "label");
                    avatar.AddAttribute(2, "Color", Color.Info);
                    avatar.AddAttribute(3, "Icon", Icons.Material.Filled.PhotoCamera);
                    avatar.AddAttribute(4, "for", "fileInput");
                    avatar.CloseComponent();
                    avatar.OpenComponent<InputFile>(5);
                    avatar.AddAttribute(6, "id", "fileInput");
                    avatar.AddAttribute(7, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadFiles));
                    avatar.AddAttribute(8, "accept", "image/*");
                    avatar.AddAttribute(9, "hidden", true);
                    avatar.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else {
                builder.OpenComponent<MudAvatar>(6);
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(avatar => {
                    avatar.OpenComponent<MudImage>(0);
                    // Points at the uploads/users folder, the same folder that UploadFiles writes
                    // into under WebRootPath.
                    avatar.AddAttribute(1, "Src", "/uploads/users/" + nowUser.UserIconPath);
                    avatar.CloseComponent();
                }));
                builder.AddAttribute(8, "Style", "height:100px; width:100px;");
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.OpenComponent<MudText>(9);
            builder.AddAttribute(10, "Align", Align.Center);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(0, nowUser.EmpName)));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(12);
            builder.AddAttribute(13, "Align", Align.Center);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(0, nowUser.JobTitle)));
            builder.CloseComponent();
        }

        private void BuildProfileFields(RenderTreeBuilder builder) {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid => {
                // Each field writes straight into nowUser when it changes; nothing reaches the
                // database until the update button runs SaveChanges.
                AddItem(grid, 12, null, 6, item => AddTextField(item, "姓名", nowUser.EmpName, value => nowUser.EmpName = value));
                AddItem(grid, 12, null, 6, item => AddTextField(item, "職稱", nowUser.JobTitle, value => nowUser.JobTitle = value));
                AddItem(grid, 12, null, 6, item => AddTextField(item, "電話", nowUser.PhoneNumber, value => nowUser.PhoneNumber = value));
                AddItem(grid, 12, null, 6, item => AddTextField(item, "Email", nowUser.Email, value => nowUser.Email = value, InputType.Email, "Dont worry, we shall not spam!", true));
            }));
            builder.CloseComponent();
        }

        private void BuildPasswordFields(RenderTreeBuilder builder) {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid => {
                // Immediate makes the field push every keystroke into Password1/Password2, so the
                // values are current when the button is clicked, even if focus never left the
                // field.
                AddItem(grid, 12, null, 6, item => AddTextField(item, "請輸入新密碼", Password1, value => Password1 = value, InputType.Password, null, true));
                AddItem(grid, 12, null, 6, item => AddTextField(item, "請再輸入一次", Password2, value => Password2 = value, InputType.Password, null, true));
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a fragment in a tab whose header shows the given text.
        /// </summary>
        private static void AddTabPanel(RenderTreeBuilder builder, string text, RenderFragment content) {
            builder.OpenComponent<MudTabPanel>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// sm is added only when given, so MudItem keeps its own default for that breakpoint; for
        /// example, AddItem(grid, 12, null, 6, ...) yields xs=12 and md=6 with no sm.
        /// </summary>
        private static void AddItem(RenderTreeBuilder builder, int xs, int? sm, int md, RenderFragment content) {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", xs);
            if (sm.HasValue) {
                builder.AddAttribute(2, "sm", sm.Value);
            }
            builder.AddAttribute(3, "md", md);
            builder.AddAttribute(4, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a card with a text header, a body taken from content and an actions row styled by
        /// actionsClass; the callers pass the actions as a fragment so each card can hold its own
        /// buttons.
        /// </summary>
        private static void AddCard(RenderTreeBuilder builder, string title, RenderFragment content, string actionsClass, RenderFragment actions) {
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "Elevation", 25);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(card => {
                card.OpenComponent<MudCardHeader>(0);
                card.AddAttribute(1, "CardHeaderContent", (RenderFragment)(header => {
                    header.OpenComponent<MudText>(0);
                    header.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
                    header.CloseComponent();
                }));
                card.CloseComponent();
                card.OpenComponent<MudCardContent>(2);
                card.AddAttribute(3, "ChildContent", content);
                card.CloseComponent();
                card.OpenComponent<MudCardActions>(4);
                card.AddAttribute(5, "Class", actionsClass);
                card.AddAttribute(6, "ChildContent", actions);
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Optional settings are added only when passed, so the text field otherwise keeps its
        /// defaults. Value together with ValueChanged forms a manual two-way binding, and because
        /// the callback is created with this as receiver, the page re-renders after each update.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, string label, string value, Action<string> valueChanged, InputType? inputType = null, string helperText = null, bool immediate = false) {
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "Variant", Variant.Outlined);
            if (helperText != null) {
                builder.AddAttribute(3, "HelperText", helperText);
            }
            if (inputType.HasValue) {
                builder.AddAttribute(4, "InputType", inputType.Value);
            }
            if (immediate) {
                builder.AddAttribute(5, "Immediate", true);
            }
            builder.AddAttribute(6, "Value", value);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.CloseComponent();
        }

        /// <summary>
        /// The click callback is bound to this component, so Blazor re-renders the page once the
        /// awaited handler finishes.
        /// </summary>
        private void AddSaveButton(RenderTreeBuilder builder, string text, Func<Task> onClick) {
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Filled);
            builder.AddAttribute(2, "StartIcon", Icons.Material.Filled.Save);
            builder.AddAttribute(3, "IconColor", Color.Secondary);
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Loads the signed-in user once; after this, nowUser changes only through field edits and
        /// the handlers' reloads.
        /// </summary>
        protected override async Task OnInitializedAsync() {

            AvatarIcon = Icons.Material.Outlined.SentimentVeryDissatisfied;
            nowUser = await _userService.getCurrentUserAsync();
        }
        private async Task ChangePassword() {
            try {
                // Only an empty string is rejected here; Identity's password rules check the rest
                // when the password is reset below.
                if (Password1.Length <= 0) {
                    await dialogService.ShowMessageBox("完成", "請輸入密碼!", "OK", null, null, new DialogOptions { NoHeader = true });
                    return;
                }
                // string.Equals is ordinal and case-sensitive here, so "Abc" and "abc" count as
                // different.
                if (Password1.Equals(Password2)) {
                    // Fetches the account again through UserManager by nowUser's key, so the reset
                    // runs on the entity UserManager works with rather than on the copy the page
                    // edits.
                    var user = await _userManager.FindByIdAsync(nowUser.Id.ToString());
                    if (user == null) {
                        await dialogService.ShowMessageBox("完成", "失敗，查無資料!", "OK", null, null, new DialogOptions { NoHeader = true });
                        return;
                    }
                    // The page's context may still track this account from an earlier change;
                    // it is reloaded so the reset does not write back older profile fields.
                    await _context.Entry(user).ReloadAsync();
                    // Identity's reset runs the password validators and renews the security
                    // stamp, so a refused password is not stored and older sign-ins lapse.
                    var token = await _userManager.GeneratePasswordResetTokenAsync(user);
                    // On success nowUser is replaced by a fresh copy, which also discards unsaved
                    // edits in the profile tab.
                    if ((await _userManager.ResetPasswordAsync(user, token, Password1)).Succeeded) {
                        nowUser = await _userService.getCurrentUserAsync();
                        StateHasChanged();
                        await dialogService.ShowMessageBox("完成", "修改完成!", "OK", null, null, new DialogOptions { NoHeader = true });


                    }
                    else {
                        // The IdentityResult errors are not shown; any refusal, such as a password
                        // the validators reject, ends in this one message.
                        await dialogService.ShowMessageBox("完成", "修改失敗!", "OK", null, null, new DialogOptions { NoHeader = true });
                    }
                }
                else {
                    // A mismatch stores nothing, and both entries stay in the fields for
                    // correction.
                    await dialogService.ShowMessageBox("", "密碼不相符!", "OK", null, null, new DialogOptions { NoHeader = true });
                }
            } catch (Exception ex) {
                Log.Error(ex, "");
                await dialogService.ShowMessageBox("失敗", "異動失敗", "OK", null, null, new DialogOptions { NoHeader = true });
                StateHasChanged();
            }
            
        }
        /// <summary>
        /// The success dialog is awaited before nowUser is reloaded, so the fields keep the typed
        /// values until the user closes it.
        /// </summary>
        private async Task SaveChanges() {
            try {
                // A short-lived context from the factory is used for each operation because a
                // long-lived Blazor component can run handlers concurrently, and a DbContext must
                // not be shared across them.
                using (var context = _factory.CreateDbContext()) {
                    // This is a direct SQL update of exactly these columns; the normalized e-mail,
                    // which Identity looks accounts up by, goes with the e-mail. Any other field
                    // edited on nowUser is not written, and the tracked UserManager copy is not
                    // refreshed.
                    context.Users.Where(e => e.Id == nowUser.Id)
                      .Update(e => new UserInfo {
                          EmpName = nowUser.EmpName,
                          Email = nowUser.Email,
                          NormalizedEmail = _userManager.NormalizeEmail(nowUser.Email),
                          JobTitle = nowUser.JobTitle,
                          PhoneNumber = nowUser.PhoneNumber,
                      });
                    context.SaveChanges();
                }
                await dialogService.ShowMessageBox("完成", "已更新!", "OK", null, null, new DialogOptions { NoHeader = true });
                nowUser = await _userService.getCurrentUserAsync();
                StateHasChanged();
            } catch (Exception ex) {
                Log.Error(ex, "");
                await dialogService.ShowMessageBox("失敗", "異動失敗", "OK", null, null, new DialogOptions { NoHeader = true });
                StateHasChanged();
            }
            
        }
        /// <summary>
        /// The user id comes from a fresh UserService call rather than from nowUser, and it names
        /// both the stored file and the UserData row.
        /// </summary>
        private async Task UploadFiles(InputFileChangeEventArgs e) {
            try {
                var userId=(await _userService.getCurrentUserAsync()).UserInfoId;

                // GetMultipleFiles(10) throws when more than ten files are picked, which lands in
                // the catch below. Accepted files are handled in turn, so the last decodable one
                // ends up as the stored icon name.
                foreach (var item in e.GetMultipleFiles(10)) {


                    string extension;

                    // OpenReadStream throws once the stream passes Constants.MaxUploadSize, so
                    // oversized files never reach disk; the catch below tells the user.
                    using (var fileStream = item.OpenReadStream(Constants.MaxUploadSize))
                    using (var memoryStream = new MemoryStream()) {
                        // The whole file is buffered in memory so that the same bytes can be used
                        // both for format detection and for writing to disk.
                        await fileStream.CopyToAsync(memoryStream);
                        fileStream.Close();
                        var bytes = memoryStream.ToArray();
                        // SkiaSharp identifies the format from the bytes rather than the file
                        // name; a file it cannot decode gives a null codec and is skipped without
                        // any message. For example, a JPEG renamed to .png reports Jpeg and so
                        // gets the extension .jpeg.
                        using (var codec = SKCodec.Create(new MemoryStream(bytes))) {
                            if (codec == null) {
                                continue;
                            }
                            extension = "." + codec.EncodedFormat.ToString().ToLowerInvariant();
                        }
                        // The name is the user id plus the detected extension, for example id 42
                        // with a PNG gives 42.png. A later upload in the same format overwrites
                        // this file, while one in another format is written beside it.
                        File.WriteAllBytes(_webHostEnvironment.WebRootPath + "/uploads/users/" + userId + extension, bytes);
                    }
                    //查詢是否有資料，沒有的話新增一筆使用者設定檔
                    using (var context = _factory.CreateDbContext()) {
                        // The row is inserted first because the batch Update below only changes
                        // rows that already exist.
                        var exist = context.UserData.Where(e => e.UserId == userId).FirstOrDefault();
                        if (exist == null) {
                            context.UserData.Add(new UserData {
                                UserId = userId
                            });
                            context.SaveChanges();
                        }
                        //更新檔名
                        context.UserData.Where(e => e.UserId == userId)
                          .Update(e => new UserData {
                              UserIconFileName = userId + extension,
                          });
                        context.SaveChanges();
                    }
                    // Reloads the user after each file, so the avatar can switch to the stored
                    // image once StateHasChanged re-renders.
                    nowUser = _userService.getCurrentUser();
                    StateHasChanged();
                }
            } catch (Exception ex) {
                Log.Error(ex, "");
                await dialogService.ShowMessageBox("失敗", "異動失敗", "OK", null, null, new DialogOptions { NoHeader = true });
                StateHasChanged();
            }





        }
        /// <summary>
        /// Only the stored file name is blanked; any image written by UploadFiles stays on disk. If
        /// no UserData row exists for the user, the update changes nothing and the success message
        /// is still shown.
        /// </summary>
        private async Task DeletePicture() {
            try {
                using (var context = _factory.CreateDbContext()) {
                    context.UserData.Where(e => e.UserId == nowUser.UserInfoId)
                      .Update(e => new UserData {
                          UserIconFileName = "",
                      });
                    context.SaveChanges();
                }
                await dialogService.ShowMessageBox("完成", "已移除!", "OK", null, null, new DialogOptions { NoHeader = true });
                nowUser = await _userService.getCurrentUserAsync();
                StateHasChanged();
            } catch (Exception ex) {
                Log.Error(ex, "");
                await dialogService.ShowMessageBox("失敗", "異動失敗", "OK", null, null, new DialogOptions { NoHeader = true });
                StateHasChanged();
            }
        }

    }
}
