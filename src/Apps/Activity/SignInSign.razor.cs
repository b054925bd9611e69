/*
 * An admin page for recording event check-ins. It loads one event from the route id and shows one
 * tab per check-in round. In any tab, an ID number can be typed and the current time stamped into
 * that round's column for every matching sign-up row. OnInitialized fills the breadcrumb, the
 * event and the round list before the first render, and the render tree reads them. OnSend reads
 * the event key and the typed ID number. The paging and sort values from the route are used only
 * to build the link back to the list.
 */
using BrabeTia.Context;
using BrabeTia.Models.SignUp;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Activity;

/// <summary>
/// Only users in the Admin role reach this page. The four routes let the list pass along as much of
/// its paging and sort state as it has, and those values return in the back link.
/// </summary>
[Authorize(Roles = "Admin")]
[Layout(typeof(MainLayout))]
[Route("/signin/sign/{Id:guid}")]
[Route("/signin/sign/{Id:guid}/{CurrentPage:int}")]
[Route("/signin/sign/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
[Route("/signin/sign/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
public class SignInSign : BaseComponent
{
    [Parameter]
    public Guid Id { get; set; } = Guid.Empty;

    [Parameter]
    public int CurrentPage { get; set; }

    [Parameter]
    public int SoryType { get; set; }

    /// <summary>
    /// When the route omits the later segments, the back link still includes them with defaults.
    /// With no page, sort type or label it becomes "/signin/0/0/".
    /// </summary>
    [Parameter]
    public string SortLabel { get; set; } = "";
    private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
    protected ActivitySetting data { get; set; } = new ActivitySetting();
    private MudForm form;
    /// <summary>
    /// Two-way bound to the form's IsValid in each tab, so it holds whatever the most recently
    /// reporting form sent.
    /// </summary>
    private bool success;
    /// <summary>
    /// Two-way bound to the form's Errors in the same way as success.
    /// </summary>
    private string[] errors = Array.Empty<string>();
    /// <summary>
    /// One field backs the ID number box in every tab. Text typed in one tab therefore shows in,
    /// and is sent from, any other tab until OnSend clears it.
    /// </summary>
    protected string Pid { get; set; } = "";

    #region 畫面

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddAttribute(1, "items", items);
        builder.CloseComponent();

        builder.OpenComponent<MudContainer>(2);
        builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
        builder.AddAttribute(4, "Class", "mt-4");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudTabs>(6);
            container.AddAttribute(7, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, TabChange));
            container.AddAttribute(8, "ChildContent", (RenderFragment)(tabs =>
            {
                // One panel per round number. The loop variable is a fresh copy on each iteration,
                // so each tab's button lambda keeps its own round rather than the last one.
                foreach (int item in times)
                {
                    tabs.OpenComponent<MudTabPanel>(9);
                    // For an event whose SignTimes is 3, this yields three tabs labelled with the
                    // event name followed by 第1次簽到, 第2次簽到 and 第3次簽到.
                    tabs.AddAttribute(10, "Text", $"{data.ActivitySettingName} 第{item}次簽到");
                    tabs.AddAttribute(11, "ChildContent", (RenderFragment)(panel =>
                    {
                        panel.OpenComponent<MudCard>(12);
                        panel.AddAttribute(13, "ChildContent", (RenderFragment)(card =>
                        {
                            card.OpenComponent<MudCardContent>(14);
                            card.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
                            {
                                content.OpenElement(16, "div");
                                content.AddAttribute(17, "class", "row");
                                content.OpenElement(18, "div");
                                content.AddAttribute(19, "class", "col-12");
                                content.OpenComponent<MudForm>(20);
                                content.AddAttribute(21, "Style", "width:100%");
                                content.AddAttribute(22, "IsValid", success);
                                content.AddAttribute(23, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                                content.AddAttribute(24, "Errors", errors);
                                content.AddAttribute(25, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                                content.AddAttribute(26, "ChildContent", (RenderFragment)(fields =>
                                {
                                    fields.OpenComponent<MudTextField<string>>(27);
                                    fields.AddAttribute(28, "Label", "身分證字號");
                                    fields.AddAttribute(29, "Variant", Variant.Outlined);
                                    fields.AddAttribute(30, "Value", Pid);
                                    fields.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Pid = value));
                                    fields.CloseComponent();
                                }));
                                // The reference capture comes after all of the form's attributes,
                                // which the render tree builder requires for a component frame.
                                content.AddComponentReferenceCapture(32, value => form = (MudForm)value);
                                content.CloseComponent();
                                content.CloseElement();
                                content.CloseElement();

                                content.OpenElement(33, "div");
                                content.AddAttribute(34, "class", "row");
                                content.OpenElement(35, "div");
                                content.AddAttribute(36, "class", "col-12 pa-4 justify-center my-4 mud-text-align-center");
                                content.OpenComponent<MudButton>(37);
                                content.AddAttribute(38, "Variant", Variant.Filled);
                                content.AddAttribute(39, "Color", Color.Primary);
                                // The tab's own round number selects which SignUpTime column
                                // OnSend writes.
                                content.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSend(item)));
                                content.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddContent(42, "簽到")));
                                content.CloseComponent();
                                content.OpenComponent<MudButton>(43);
                                content.AddAttribute(44, "Variant", Variant.Filled);
                                content.AddAttribute(45, "Color", Color.Secondary);
                                // Returns to the list with the same page, sort type and sort label
                                // this page was opened with.
                                content.AddAttribute(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/signin/{CurrentPage}/{SoryType}/{SortLabel}")));
                                content.AddAttribute(47, "Class", "mx-2");
                                content.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, "返回")));
                                content.CloseComponent();
                                content.CloseElement();
                                content.CloseElement();
                            }));
                            card.CloseComponent();
                        }));
                        panel.CloseComponent();
                    }));
                    tabs.CloseComponent();
                }
            }));
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion

    #region 初始化

    protected override void OnInitialized()
    {
        using BrabeTiaContext context = _dbContextFactory.CreateDbContext();
        // Breadcrumb trail comes from the shared service, keyed by 0.
        items = _commonService.GetBreadcrumbItem(0);
        // Loads the event named in the route. Its key scopes every check-in update in OnSend. An
        // id that matches no event gives an empty one, which has no rounds.
        data = context.ActivitySetting.Where(e => e.ActivitySettingId == Id).FirstOrDefault() ?? new ActivitySetting();
        // Builds the round numbers 1 through SignTimes. A SignTimes of 0, or an unknown event,
        // gives no tabs at all. A value above 5 gives extra tabs whose button always reports
        // failure, since OnSend writes only rounds 1 to 5.
        for (int i = 1; i <= data.SignTimes; i++)
        {
            times.Add(i);
        }
        base.OnInitialized();
    }

    #endregion
    /// <summary>
    /// Filled once in OnInitialized and read by the render loop. Because OnInitialized runs once
    /// per component instance, a later change of Id on the same instance leaves this list as it
    /// was.
    /// </summary>
    protected List<int> times = new List<int>();

    /// <summary>
    /// Bound to the tabs' ActivePanelIndexChanged but does nothing, so switching tabs keeps the
    /// typed ID number.
    /// </summary>
    protected async Task TabChange(int i)
    {

    }
    #region  OnSend
    /// <summary>
    /// Records the current time as the check-in for this round of the attendee with the typed ID
    /// number. Rounds 1 to 5 each map to their own SignUpTime column. Any other value falls to
    /// default and writes nothing; when no row was updated the failure message shows instead of
    /// the completion message.
    /// </summary>
    protected void OnSend(int round)
    {
        using BrabeTiaContext context = _dbContextFactory.CreateDbContext();
        // Stays 0 when the round is outside 1 to 5 or when no row matches both the event key and
        // the ID number.
        int count = 0;

        switch (round)
        {
            case 1:
                // Batch update that runs directly in the database without loading entities. Every
                // row with this event key and ID number gets the time; the count of rows updated
                // decides the message below.
                count = context.SignUpDetail.Where(e => e.ActivitySettingKey == data.ActivitySettingKey && e.SignUpPid == Pid).Update(e => new SignUpDetail
                {
                    SignUpTime1 = DateTime.Now
                });
                break;
            // Rounds 2 to 5 repeat the round 1 filter and differ only in which time column they
            // set.
            case 2:
                count = context.SignUpDetail.Where(e => e.ActivitySettingKey == data.ActivitySettingKey && e.SignUpPid == Pid).Update(e => new SignUpDetail
                {
                    SignUpTime2 = DateTime.Now
                });
                break;
            case 3:
                count = context.SignUpDetail.Where(e => e.ActivitySettingKey == data.ActivitySettingKey && e.SignUpPid == Pid).Update(e => new SignUpDetail
                {
                    SignUpTime3 = DateTime.Now
                });
                break;
            case 4:
                count = context.SignUpDetail.Where(e => e.ActivitySettingKey == data.ActivitySettingKey && e.SignUpPid == Pid).Update(e => new SignUpDetail
                {
                    SignUpTime4 = DateTime.Now
                });
                break;
            case 5:
                count = context.SignUpDetail.Where(e => e.ActivitySettingKey == data.ActivitySettingKey && e.SignUpPid == Pid).Update(e => new SignUpDetail
                {
                    SignUpTime5 = DateTime.Now
                });
                break;
            default:
                break;


        }

        context.SaveChanges();
        // Cleared after every attempt, successful or not, so the box is empty for the next
        // attendee.
        Pid = "";
        // Two matching rows give a count of 2 and the completion message. An ID number with no
        // sign-up for this event gives 0 and the failure message. The returned task is not
        // awaited, so the re-render below runs without waiting for the dialog to close.
        _dialogService.ShowMessageBox(
            "",
            count > 0 ? "簽到完成" : "簽到失敗",
            yesText: "OK");
        // Re-renders so every tab's text box shows the cleared ID number.
        StateHasChanged();

    }
    #endregion

}
