/*
 * A Blazor admin page that loads one ReportContent record by the route id and shows its name, sort
 * order and description in a MudBlazor form. The page is built by hand in BuildRenderTree.
 * OnInitialized reads the row without tracking, or starts a new object carrying the route id when
 * no row exists. The render methods nest paper, tabs, card, grid and form, and bind every field
 * directly to that one data object. Save validates the captured form, inserts a minimal row if the
 * id is absent, then bulk-updates the editable columns and reports the outcome in a message box.
 */
using BrabeTia.Context;
using BrabeTia.Models;
using BrabeTia.Models.Core;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Admin.ContentSetting
{
    /// <summary>
    /// Both routes open the same page, and the id segment must parse as a GUID. Only users in the
    /// Admin role can reach it.
    /// </summary>
    [Route("/bk/contentsetting/data/{id:guid}")]
    [Route("/contentsetting/data/{id:guid}")]
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    public class ReportContentData : BaseComponent
    {
        /// <summary>
        /// The route id is the key for both the initial load and every insert or update made by
        /// Save.
        /// </summary>
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;
        /// <summary>
        /// This list starts empty and is replaced in OnInitialized, before the first render passes
        /// it to PageHeader.
        /// </summary>
        private List<BreadcrumbItem> items = new();
        public Position Position { get; set; } = Position.Bottom;
        /// <summary>
        /// This placeholder is overwritten by the reference capture in RenderForm after the first
        /// render. Save calls Validate and reads IsValid on that captured instance, not on this
        /// one.
        /// </summary>
        private MudForm form = new MudForm();
        /// <summary>
        /// The success and errors fields are two-way bound to the rendered MudForm through its
        /// changed callbacks.
        /// </summary>
        private bool success;
        private string[] errors = Array.Empty<string>();
        /// <summary>
        /// This is the single object that every text field reads from and writes to. Save copies
        /// its values into the database.
        /// </summary>
        protected BrabeTia.Models.Core.ReportContent data { get; set; } = new();

        /// <summary>
        /// Sequence numbers only need to be unique within one builder, which is why each nested
        /// RenderFragment restarts counting at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(4, "Class", "mt-4");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudPaper>(0);
                paper.AddAttribute(1, "ChildContent", (RenderFragment)RenderTabs);
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderTabs(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTabs>(0);
            builder.AddAttribute(1, "Outlined", true);
            builder.AddAttribute(2, "Position", Position);
            builder.AddAttribute(3, "Rounded", true);
            builder.AddAttribute(4, "Border", true);
            builder.AddAttribute(5, "ApplyEffectsToContainer", true);
            builder.AddAttribute(6, "Class", "mt-8");
            builder.AddAttribute(7, "PanelClass", "pa-6");
            builder.AddAttribute(8, "MaxHeight", (int?)1080);
            builder.AddAttribute(9, "Style", "height:100% ;");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(0);
                tabs.AddAttribute(1, "Text", "說明資料");
                tabs.AddAttribute(2, "ChildContent", (RenderFragment)RenderCard);
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "Style", "width:100%");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(0);
                card.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudGrid>(0);
                    content.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
                    {
                        grid.OpenComponent<MudItem>(0);
                        grid.AddAttribute(1, "xs", 12);
                        grid.AddAttribute(2, "sm", 12);
                        grid.AddAttribute(3, "xl", 12);
                        grid.AddAttribute(4, "ChildContent", (RenderFragment)RenderForm);
                        grid.CloseComponent();
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();
                card.OpenComponent<MudCardActions>(2);
                card.AddAttribute(3, "ChildContent", (RenderFragment)RenderActions);
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "IsValid", success);
            // Each change is stored back in the field, so the next render passes the current value
            // to the form instead of resetting it.
            builder.AddAttribute(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
            builder.AddAttribute(3, "Errors", errors);
            builder.AddAttribute(4, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(fields =>
            {
                // Each AddTextField call uses offsets 0 to 6 from its base number. Bases of 0, 10
                // and 20 therefore never collide: the second field uses 10 to 16.
                AddTextField(fields, 0, "名稱", "請輸入名稱", data.ReportContentName, value => data.ReportContentName = value);
                AddTextField(fields, 10, "排序", "請輸入排序", data.SortBy, value => data.SortBy = value);
                // Passing 10 gives the description a multi-line input. The other two fields omit
                // lines and render as single-line inputs.
                AddTextField(fields, 20, "說明", "請輸入說明", data.ReportContentData, value => data.ReportContentData = value, 10);
            }));
            // This capture is what replaces the placeholder form field with the live component
            // instance.
            builder.AddComponentReferenceCapture(6, value => form = (MudForm)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// T is inferred from the bound property, so MudTextField&lt;T&gt; matches that property's
        /// type. When lines is null, offset 4 is simply skipped, and gaps in sequence numbers are
        /// allowed.
        /// </summary>
        private void AddTextField<T>(RenderTreeBuilder builder, int sequence, string label, string requiredError, T value, Action<T> setValue, int? lines = null)
        {
            builder.OpenComponent<MudTextField<T>>(sequence);
            builder.AddAttribute(sequence + 1, "Label", label);
            builder.AddAttribute(sequence + 2, "Required", true);
            builder.AddAttribute(sequence + 3, "RequiredError", requiredError);
            if (lines.HasValue)
            {
                builder.AddAttribute(sequence + 4, "Lines", lines.Value);
            }
            builder.AddAttribute(sequence + 5, "Value", value);
            // Creating the callback with this as receiver makes the component re-render after
            // setValue runs.
            builder.AddAttribute(sequence + 6, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.CloseComponent();
        }

        private void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Filled);
            builder.AddAttribute(2, "StartIcon", Icons.Material.Filled.Save);
            builder.AddAttribute(3, "IconColor", Color.Secondary);
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, "儲存")));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(6);
            builder.AddAttribute(7, "Variant", Variant.Filled);
            builder.AddAttribute(8, "Color", Color.Secondary);
            // The back button leaves the page without saving. Unsaved edits in data are discarded.
            builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo("/contentsetting")));
            builder.AddAttribute(10, "Class", "mx-2");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(0, "返回")));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // When no row matches Id, a fresh object keyed by the route id is used instead, so the
            // form opens empty and Save will create the record.
            data = _context.ReportContent.AsNoTracking().Where(e => e.ReportContentId == Id).FirstOrDefault();
            if (data is null)
            {
                data = new BrabeTia.Models.Core.ReportContent { ReportContentId= Id };
            }
            items = _commonService.GetBreadcrumbItem(52);
            base.OnInitialized();
        }

        protected void UploadFile()
        {
            // This calls the browser function TriggerClick with an element id. The returned task
            // is not awaited.
            _jSRuntime.InvokeVoidAsync("TriggerClick", "folderileInput");
        }

        private async Task Save()
        {
            // The required fields are checked first; an empty one shows its error and stops the save.
            await form.Validate();
            if (!form.IsValid)
            {
                return;
            }
            // Each save uses its own context built from _dbOptions, which is disposed when the
            // method returns.
            using var db = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();

                // The bulk update below only changes rows that already exist. A missing row is
                // therefore inserted first with the name and creation fields, which gives the
                // update a target.
                if (db.ReportContent.AsNoTracking().Where(e => e.ReportContentId == Id).FirstOrDefault() is null)
                {
                    var entry = new BrabeTia.Models.Core.ReportContent
                    {
                        ReportContentId = Id,
                        ReportContentName = data.ReportContentName,
                        CreatedTime=DateTime.Now,
                        CreatedBy=user.UserInfoId                    
                    };
                    db.ReportContent.Add(entry);
                    db.SaveChanges();
                }

                // The Z.EntityFramework.Plus batch Update is sent to the database as its own
                // UPDATE statement and does not pass through the change tracker. It writes the
                // sort order, description and last-update fields that the insert left unset.
                db.ReportContent.Where(e => e.ReportContentId == Id).Update(e => new BrabeTia.Models.Core.ReportContent
                {
                    ReportContentId = Id,
                    ReportContentName = data.ReportContentName,
                    SortBy = data.SortBy,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    ReportContentData=data.ReportContentData
                });
                await db.SaveChangesAsync();

                await _dialogService.ShowMessageBox("完成", "已儲存!", "OK", options: new DialogOptions() { NoHeader = true });
            }
            catch (Exception ex)
            {
                // Any failure from the user lookup, insert or update ends up here. It is logged
                // with an empty message template and then shown to the user as a failure dialog.
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("失敗", "異動失敗", "OK", options: new DialogOptions() { NoHeader = true });
            }
        }
        
    }
}
