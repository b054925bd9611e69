/*
 * An admin-only page that loads the site's AppSetting, lets the user edit its system name, domain
 * and barcode separator, and saves it back. OnInitialized fills the breadcrumb list and the
 * setting object before the first render. BuildRenderTree then builds the page by hand: a header,
 * a form whose text fields write edits straight into that object, and a save button. The button
 * calls OnSend, which passes the edited object to the setting service and shows a success or
 * failure dialog. The services used here are not declared in this class, so they come from
 * BaseComponent.
 */
using BrabeTia.Models.Core;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using BrabeTia.Shares.Shared;
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Components.Authorization;

namespace BrabeTia.Admin.Apps.Admin
{
    /// <summary>
    /// Only users in the Admin role can open this page, which is served at /bk/systemsetting inside
    /// MainLayout.
    /// </summary>
    [Authorize(Roles = "Admin"), Route("/bk/systemsetting"), Layout(typeof(MainLayout))]
    public class SystemSettings : BaseComponent
    {
        /// <summary>
        /// Null until the reference capture inside the MudForm sets it during rendering.
        /// </summary>
        MudForm form;
        List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// Starts as an empty AppSetting so the fields have an object to read before OnInitialized
        /// replaces it; every edit changes this one instance in place.
        /// </summary>
        protected AppSetting data { get; set; } = new AppSetting();

        protected override void OnInitialized()
        {
            // Passes 80 to the common service, and the returned list feeds the PageHeader below.
            items = _commonService.GetBreadcrumbItem(80);
            data = _settingService.GetSetting();

            base.OnInitialized();
        }

        /// <summary>
        /// These two fields track the form's validity and error messages, updated through the
        /// IsValidChanged and ErrorsChanged callbacks below.
        /// </summary>
        bool success;
        string[] errors = { };

        /// <summary>
        /// Sequence numbers 0 to 50 are fixed literals that Blazor's diff uses to match frames
        /// between renders. Each must stay unique and unchanged, so a new element needs a number
        /// not yet used.
        /// </summary>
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
                container.OpenComponent<MudCard>(6);
                container.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(8);
                    card.AddAttribute(9, "ChildContent", (RenderFragment)(cardContent =>
                    {
                        cardContent.OpenComponent<MudForm>(10);
                        cardContent.AddAttribute(11, "Style", "width:99%");
                        cardContent.AddAttribute(12, "IsValid", success);
                        cardContent.AddAttribute(13, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => { success = value; }));
                        cardContent.AddAttribute(14, "Errors", errors);
                        cardContent.AddAttribute(15, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => { errors = value; }));
                        cardContent.AddAttribute(16, "ChildContent", (RenderFragment)(formContent =>
                        {
                            formContent.OpenComponent<MudGrid>(17);
                            formContent.AddAttribute(18, "ChildContent", (RenderFragment)(grid =>
                            {
                                grid.OpenComponent<MudItem>(19);
                                grid.AddAttribute(20, "xs", 4);
                                grid.AddAttribute(21, "ChildContent", (RenderFragment)(item =>
                                {
                                    item.OpenComponent<MudCard>(22);
                                    item.AddAttribute(23, "ChildContent", (RenderFragment)(settingCard =>
                                    {
                                        settingCard.OpenComponent<MudCardHeader>(24);
                                        settingCard.AddAttribute(25, "ChildContent", (RenderFragment)(header =>
                                        {
                                            header.AddMarkupContent(26, "系統設定");
                                        }));
                                        settingCard.CloseComponent();

                                        settingCard.OpenComponent<MudCardContent>(27);
                                        settingCard.AddAttribute(28, "ChildContent", (RenderFragment)(fields =>
                                        {
                                            fields.OpenComponent<MudTextField<string>>(29);
                                            fields.AddAttribute(30, "Label", "網站名稱");
                                            // Value plus ValueChanged gives two-way binding:
                                            // typing sets data.systemname directly, so OnSend
                                            // needs no copy step.
                                            fields.AddAttribute(31, "Value", data.systemname);
                                            fields.AddAttribute(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { data.systemname = value; }));
                                            fields.CloseComponent();

                                            fields.OpenComponent<MudTextField<string>>(33);
                                            fields.AddAttribute(34, "Label", "網址");
                                            // Bound the same way, so edits land in data.domain.
                                            fields.AddAttribute(35, "Value", data.domain);
                                            fields.AddAttribute(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { data.domain = value; }));
                                            fields.CloseComponent();

                                            fields.OpenComponent<MudTextField<string>>(37);
                                            fields.AddAttribute(38, "Label", "條碼分隔符號");
                                            // Bound the same way, so edits land in
                                            // data.BarcodeSplit.
                                            fields.AddAttribute(39, "Value", data.BarcodeSplit);
                                            fields.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { data.BarcodeSplit = value; }));
                                            fields.CloseComponent();
                                        }));
                                        settingCard.CloseComponent();
                                    }));
                                    item.CloseComponent();
                                }));
                                grid.CloseComponent();
                            }));
                            formContent.CloseComponent();
                        }));
                        // Stores the rendered MudForm instance in form; it is added after the
                        // form's attributes and before its closing call.
                        cardContent.AddComponentReferenceCapture(41, value => { form = (MudForm)value; });
                        cardContent.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();

                container.OpenComponent<MudPaper>(42);
                container.AddAttribute(43, "Class", "pa-4 justify-center my-4 mud-text-align-center");
                container.AddAttribute(44, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudButton>(45);
                    paper.AddAttribute(46, "Variant", Variant.Filled);
                    paper.AddAttribute(47, "Color", Color.Primary);
                    // Because the callback is created with this component as receiver, Blazor
                    // re-renders the page after OnSend finishes.
                    paper.AddAttribute(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                    paper.AddAttribute(49, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(50, "儲存");
                    }));
                    paper.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        async Task OnSend()
        {
            try
            {
                // Waits on the save task's result; true shows "完成" (done), while false shows "失敗"
                // (failed).
                var chk = _settingService.SaveSetting(data).Result;
                if (chk)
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
                // Any exception from saving is logged through Serilog, and the user then sees the
                // same failure dialog as a false result.
                Serilog.Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
        }
    }
}
