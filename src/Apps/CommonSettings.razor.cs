/*
 * Admin-only page that loads the application setting at initialization, then on send validates the
 * form, saves the setting and reports the outcome in a message box, with exceptions logged and
 * shown as the same failure message as a false save result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using BrabeTia.Admin.Services.Users;
using System.ComponentModel.DataAnnotations;
using BrabeTia.Shares.Shared;
using BrabeTia.Models.Core;
using Serilog;

namespace BrabeTia.Admin.Apps;
[Route("/commonsetting")]
[Authorize(Roles = "Admin")]
[Layout(typeof(MainLayout))]
public partial class CommonSettings : BaseComponent
{
    private List<BreadcrumbItem> items = new();
    protected AppSetting data { get; set; } = new();
    private MudForm form;
    private string[] errors = Array.Empty<string>();
    private bool success;
    protected override void OnInitialized()
    {
        // Breadcrumbs and the setting load synchronously before first render; data is the object
        // later sent to SaveSetting.
        items = _commonService.GetBreadcrumbItem(80);
        data = _settingService.GetSetting();
        base.OnInitialized();
    }
    private async Task OnSend()
    {
        form.Validate();

        // Saving proceeds only when success is true after Validate runs.
        if (!success)
        {
            return;
        }
        try
        {
            var result = _settingService.SaveSetting(data).Result;
            if (result)
            {

                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
            else
            {
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }

        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
            await _dialogService.ShowMessageBox("", "失敗", "OK");
        }
    }
    // for email check
    private IEnumerable<string> EmailTypeCheck(string email)
    {
        {
            // Null or empty input yields no errors, so an empty email passes; the whitespace and
            // format checks run independently, so both messages may appear.
            if (string.IsNullOrEmpty(email)) yield break;

            if (email.Where(e => char.IsWhiteSpace(e)).Any())
                yield return "E-mail格式錯誤，請刪除空白字元再重試。";
            if (!new EmailAddressAttribute().IsValid(email))
                yield return "Email格式錯誤";
        }
    }
}
