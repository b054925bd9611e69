/*
 * Admin-only Blazor page that edits one CopyWriting record, chosen by the Guid in the route. On
 * initialization GetData loads that record. If none exists, it builds an unsaved one whose sort
 * value sits 10 above the highest for the current culture. The render tree builds name and sort
 * fields plus a textarea that the TinyMCE scripts take over after the first render. Saving inserts
 * a row if needed, reads the editor text through JS, batch-updates the row and then reloads it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.CopyWrite
{
    /// <summary>
    /// All four routes need the Guid; page, sort type and sort label are optional trailing segments
    /// that are only passed back into the list URL by the back button.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]

    [Route("/copywrite/data/{Id:guid}")]
    [Route("/copywrite/data/{Id:guid}/{CurrentPage:int}")]
    [Route("/copywrite/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
    [Route("/copywrite/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]

    public class CopyWriteData : BaseComponent
    {

        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;

        [Parameter]
        public int CurrentPage { get; set; }

        [Parameter]
        public int SoryType { get; set; }
        [Parameter]
        public string SortLabel { get; set; } = "";

        protected string innersearchString = "";

        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        /// <summary>
        /// Starts as an empty entity, and GetData always replaces it with a non-null one, so the
        /// bindings in BuildForm never see null.
        /// </summary>
        protected CopyWriting data { get; set; } = new CopyWriting();
        protected List<Zone> zones { get; set; } = new List<Zone>();

        protected MudTable<Zone> table;

        protected Zone selectedData;

        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(101);
            GetData();
            base.OnInitialized();
        }
        private MudForm form;
        private bool success;

        private string[] errors = new string[] { };
        public Position Position { get; set; } = Position.Top;

        /// <summary>
        /// Builds header breadcrumbs, then container, paper and card nested through ChildContent
        /// fragments; the card body comes from BuildForm and the actions from BuildActions.
        /// Sequence numbers are fixed per call site because Blazor diffs by them, and each fragment
        /// lambda keeps its own numbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(4, "Class", "mt-4");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(paperBuilder =>
            {
                paperBuilder.OpenComponent<MudPaper>(6);
                paperBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<MudCard>(8);
                    cardBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(cardContentBuilder =>
                    {
                        cardContentBuilder.OpenComponent<MudCardContent>(10);
                        cardContentBuilder.AddAttribute(11, "ChildContent", (RenderFragment)BuildForm);
                        cardContentBuilder.CloseComponent();
                        cardContentBuilder.OpenComponent<MudCardActions>(12);
                        cardContentBuilder.AddAttribute(13, "ChildContent", (RenderFragment)BuildActions);
                        cardContentBuilder.CloseComponent();
                    }));
                    cardBuilder.CloseComponent();
                }));
                paperBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-10");
            builder.OpenComponent<MudForm>(4);
            builder.AddAttribute(5, "Style", "width:100%");
            builder.AddAttribute(6, "IsValid", success);
            // Two-way binds the form's validity into success and its errors into errors through
            // callbacks, mirroring @bind-IsValid and @bind-Errors.
            builder.AddAttribute(7, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
            builder.AddAttribute(8, "Errors", errors);
            builder.AddAttribute(9, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<MudTextField<string>>(11);
                fieldBuilder.AddAttribute(12, "Label", "文案名稱");
                fieldBuilder.AddAttribute(13, "Value", data.CopyWritingName);
                fieldBuilder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.CopyWritingName = value));
                fieldBuilder.CloseComponent();
                // Typed as int with a number input so SortBy binds directly without string
                // parsing.
                fieldBuilder.OpenComponent<MudTextField<int>>(15);
                fieldBuilder.AddAttribute(16, "Label", "排序");
                fieldBuilder.AddAttribute(17, "InputType", InputType.Number);
                fieldBuilder.AddAttribute(18, "Value", data.SortBy);
                fieldBuilder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.SortBy = value));
                fieldBuilder.CloseComponent();
                fieldBuilder.OpenElement(20, "div");
                fieldBuilder.AddAttribute(21, "class", "d-flex");
                fieldBuilder.OpenElement(22, "textarea");
                fieldBuilder.AddAttribute(23, "id", "CopyWritingContent");
                fieldBuilder.AddAttribute(24, "name", "CopyWritingContent");
                fieldBuilder.AddAttribute(25, "class", "mceEditor");
                // Manual equivalent of @bind on the textarea: the value is formatted for display,
                // onchange writes back through a binder, and SetUpdatesAttributeName tells the
                // renderer the browser may change value. Once TinyMCE replaces the textarea,
                // OnSend reads the content from the editor through JS instead of relying on this
                // binding.
                fieldBuilder.AddAttribute(26, "value", BindConverter.FormatValue(data.CopyWritingContent));
                fieldBuilder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder<string>(this, value => data.CopyWritingContent = value, data.CopyWritingContent));
                fieldBuilder.SetUpdatesAttributeName("value");
                fieldBuilder.CloseElement();
                fieldBuilder.CloseElement();
            }));
            // The reference capture has to come after every attribute of MudForm and before
            // CloseComponent, as RenderTreeBuilder requires.
            builder.AddComponentReferenceCapture(28, reference => form = (MudForm)reference);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Filled);
            builder.AddAttribute(2, "Color", Color.Primary);
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(5, "儲存")));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(6);
            builder.AddAttribute(7, "Variant", Variant.Filled);
            builder.AddAttribute(8, "Color", Color.Secondary);
            // Returns to the list with the same page and sort state. With default parameters the
            // URL becomes "/copywrite/0/0/".
            builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/copywrite/{CurrentPage}/{SoryType}/{SortLabel}")));
            builder.AddAttribute(10, "Class", "mx-2");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(12, "返回")));
            builder.CloseComponent();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The editor scripts run only after the first render, because the textarea must
            // already exist in the DOM. The unload function is called before the loader.
            if (firstRender)
            {
                //TinyMCE 初始化
                await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
                await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        protected void GetData()
        {
            // Looks up by Id only, with no culture filter, so an existing record loads whatever
            // its LCID.
            data = _context.CopyWriting.Where(e => e.CopyWritingId == Id).FirstOrDefault();
            if (data == null)
            {
                // Takes the highest SortBy among records of the current culture. For example, if
                // the top value is 40 the new record gets 50. With no records FirstOrDefault
                // yields 0, so the new record gets 10.
                var sort = _context.CopyWriting.OrderByDescending(e => e.SortBy).Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).Select(e => e.SortBy).FirstOrDefault();
                data = new CopyWriting
                {
                    CopyWritingId = Id,
                    SortBy = sort + 10,
                    LCID = CultureInfo.CurrentCulture.LCID,
                };
            }

            // Needed because GetData also runs after a save, outside the normal render cycle, and
            // the form must show the reloaded values.
            StateHasChanged();
        }

        private async Task OnSend()
        {
            try
            {
                // A fresh context just for this save, disposed when the method ends by the using
                // declaration. It is separate from the injected _context that GetData reads.
                using var context = new BrabeTiaContext(_dbOptions);

                var user = _userService.getCurrentUser();

                // The batch Update below only touches rows that already exist. So a missing record
                // is inserted first, with creator, time and culture, and committed by the
                // SaveChanges on the next line.
                var existing = context.CopyWriting.Where(e => e.CopyWritingId == this.Id).FirstOrDefault();
                if (existing == null)
                {
                    context.CopyWriting.Add(new CopyWriting { CopyWritingId = this.Id, CreatedBy = user.UserInfoId, CreatedTime = DateTime.Now, LCID = CultureInfo.CurrentCulture.LCID });
                }

                context.SaveChanges();

                // Pulls the current editor HTML into data so the update includes it.
                data.CopyWritingContent = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "CopyWritingContent");

                // Z.EntityFramework.Plus Update runs as one UPDATE statement straight away,
                // outside the change tracker. It writes only the listed columns, so the creation
                // fields set on insert are kept.
                context.CopyWriting.Where(e => e.CopyWritingId == this.Id).Update(e => new CopyWriting
                {
                    SortBy = data.SortBy,
                    CopyWritingName = data.CopyWritingName,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    CopyWritingContent = data.CopyWritingContent,
                });

                await context.SaveChangesAsync();

                await _dialogService.ShowMessageBox(
                    "",
                    "完成",
                    yesText: "OK");

                // Reloads through GetData so the form shows what is now stored.
                GetData();
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, including the database or JS calls, is logged
                // with its exception and reported with the failure dialog; data is not reloaded.
                Serilog.Log.Error(ex, "");

                await _dialogService.ShowMessageBox(
                   "",
                   "失敗",
                   yesText: "OK");
            }
        }
    }
}
