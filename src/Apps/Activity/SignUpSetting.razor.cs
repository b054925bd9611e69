/*
 * Admin-only page at /signup/setting that loads the sign-up settings on initialization, binds them
 * to a form, and saves them on send, reporting the outcome in a message box.
 */
using BrabeTia.Models.Core;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;

namespace BrabeTia.Admin.Apps.Activity
{

    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/signup/setting")]
    public partial class SignUpSetting : BaseComponent
    {
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        protected BrabeTia.Models.Core.SignUpSetting data { get; set; } = new BrabeTia.Models.Core.SignUpSetting();

        private MudForm form = default!;
        string[] errors = Array.Empty<string>();
        bool success;

        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(80);

            // Replaces the default empty settings object, so the form edits whatever the setting
            // service returns.
            data = _settingService.GetSignUpSetting();

            base.OnInitialized();
        }

        private async Task OnSend()
        {
            try
            {
                // Waits synchronously for the save result; true shows the completion message,
                // false the failure one.
                if (_settingService.SaveSignUpSetting(data).Result)
                {
                    await _dialogService.ShowMessageBox(string.Empty, "完成", "OK");
                }
                else
                {
                    await _dialogService.ShowMessageBox(string.Empty, "失敗", "OK");
                }
            }
            catch (Exception ex)
            {
                // An exception during the save is logged and shown with the same failure message
                // as a false result.
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox(string.Empty, "失敗", "OK");
            }
        }
    }
}
