/*
 * Renders and saves the admin edit page for one product class, identified by the Guid in the route
 * and open only to the Admin role. OnInitialized loads the row from the shared context, or builds
 * a new in-memory record for the current culture with the next sort value. The render tree binds
 * each input to that record, plus two string fields that hold the parent and banner selections.
 * After the first render, JavaScript calls start the rich-text editor on the content textarea.
 * Saving inserts a stub row when none exists, parses the string selections back into Guids, and
 * writes the form's columns with one batch update.
 */
using BrabeTia.Context;
using BrabeTia.Models.Products;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;
using System.Globalization;
using System.Linq.Expressions;
using System.Text.Encodings.Web;
using System.Web;
using Z.EntityFramework.Plus;
using BrabeTia.Models.Core;
using BrabeTia.Shares.Shared;
using Task = System.Threading.Tasks.Task;

namespace BrabeTia.Admin.Apps.Prodocts
{
    /// <summary>
    /// The route matches only a Guid segment, which becomes Id for both loading and saving.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/productclass/data/{Id:guid}")]
    public class ProductClassData : BaseComponent
    {
        /// <summary>
        /// MudForm is captured by the reference callback in BuildRenderTree; success and errors
        /// mirror its IsValid and Errors through their change callbacks.
        /// </summary>
        MudForm form;
        bool success;


        /// <summary>
        /// When no row has this Id, the page builds a new record with it, so the same route serves
        /// both editing and adding.
        /// </summary>
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;

        List<MudBlazor.BreadcrumbItem> items = new List<MudBlazor.BreadcrumbItem>();
        /// <summary>
        /// Every input writes into this record. OnInitialized replaces it with the loaded row or a
        /// new one, and OnSend reads it back to build the update.
        /// </summary>
        protected BrabeTia.Models.Products.ProductClass data { get; set; } = new BrabeTia.Models.Products.ProductClass();
        string[] errors = new string[] { };

        /// <summary>
        /// Holds the selected banner as a lowercase Guid string. When it is empty, OnSend leaves
        /// data.BannerId as it was loaded.
        /// </summary>
        protected string StrBannerID = "";
        /// <summary>
        /// Holds the cascader's parent selection as a string. The value "0" comes from the
        /// placeholder item and is saved as Guid.Empty.
        /// </summary>
        protected string ParaentId = "";
        /// <summary>
        /// Added first to productClassOptions, so the cascader offers a no-parent choice.
        /// </summary>
        protected CascaderItem defaultCascaderItem = new CascaderItem { Value = "0", Text = "請選擇" };
        protected List<CascaderItem> productClassOptions = new List<CascaderItem>();

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer can diff frames. Keep
        /// them unique when adding markup; BuildFormFields fills the range 18 to 119, which ends
        /// just before the 120 used for the form reference.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n");
            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MudBlazor.MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(7);
                container.AddAttribute(8, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(9);
                    card.AddAttribute(10, "ChildContent", (RenderFragment)(cardContent =>
                    {
                        cardContent.OpenComponent<MudForm>(11);
                        cardContent.AddAttribute(12, "Style", "width:99%");
                        // Two-way binding: MudForm reports validity and errors through these
                        // callbacks, which write back into success and errors.
                        cardContent.AddAttribute(13, "IsValid", success);
                        cardContent.AddAttribute(14, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                        cardContent.AddAttribute(15, "Errors", errors);
                        cardContent.AddAttribute(16, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                        cardContent.AddAttribute(17, "ChildContent", (RenderFragment)BuildFormFields);
                        cardContent.AddComponentReferenceCapture(120, value => form = (MudForm)value);
                        cardContent.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
                container.AddMarkupContent(121, "\n\n    ");
                container.OpenComponent<MudPaper>(122);
                container.AddAttribute(123, "Class", "pa-4 justify-center my-4 mud-text-align-center");
                container.AddAttribute(124, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudButton>(125);
                    paper.AddAttribute(126, "Variant", MudBlazor.Variant.Filled);
                    paper.AddAttribute(127, "Color", MudBlazor.Color.Primary);
                    // Save runs OnSend, which reads the editor content and writes to the database.
                    paper.AddAttribute(128, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                    paper.AddAttribute(129, "ChildContent", (RenderFragment)(saveText => saveText.AddMarkupContent(130, "儲存")));
                    paper.CloseComponent();
                    paper.AddMarkupContent(131, "\n        ");
                    paper.OpenComponent<MudButton>(132);
                    paper.AddAttribute(133, "Variant", MudBlazor.Variant.Filled);
                    paper.AddAttribute(134, "Color", MudBlazor.Color.Secondary);
                    // Back navigates to the list without saving, so any edits held in data are
                    // dropped.
                    paper.AddAttribute(135, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo("/ProductClass")));
                    paper.AddAttribute(136, "Class", "mx-2");
                    paper.AddAttribute(137, "ChildContent", (RenderFragment)(backText => backText.AddMarkupContent(138, "返回")));
                    paper.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildFormFields(RenderTreeBuilder fields)
        {
            fields.OpenComponent<MudTextField<string>>(18);
            fields.AddAttribute(19, "Label", "分類名稱");
            fields.AddAttribute(20, "Text", data.ProductClassName);
            // The name field goes through OnClassNameChange instead of a plain setter, so changing
            // the name also overwrites the SEO title, the keywords and the social title.
            fields.AddAttribute(21, "TextChanged", EventCallback.Factory.Create<string>(this, OnClassNameChange));
            fields.CloseComponent();
            fields.AddMarkupContent(22, "\n                ");
            // AddTextField uses four sequence numbers starting at its base, here 23 to 26, which
            // is why the next markup starts at 27.
            AddTextField(fields, 23, "網址分類名稱(不得含有任何符號)", data.ProductUrlClassName, value => data.ProductUrlClassName = value);
            fields.AddMarkupContent(27, "\n                ");
            fields.OpenComponent<MudTextField<int>>(28);
            fields.AddAttribute(29, "Label", "排序");
            fields.AddAttribute(30, "Value", data.SortBy);
            fields.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.SortBy = value));
            fields.CloseComponent();
            fields.AddMarkupContent(32, "\n                ");
            fields.OpenComponent<MudSwitch<bool>>(33);
            fields.AddAttribute(34, "Color", MudBlazor.Color.Primary);
            fields.AddAttribute(35, "Value", data.IsActive);
            fields.AddAttribute(36, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => data.IsActive = value));
            fields.AddAttribute(37, "ChildContent", (RenderFragment)(switchText => switchText.AddMarkupContent(38, "是否啟用")));
            fields.CloseComponent();
            fields.AddMarkupContent(39, "\n                <br>\n                ");
            fields.OpenComponent<Cascader<string>>(40);
            fields.AddAttribute(41, "PlaceHolder", "上層分類");
            fields.AddAttribute(42, "Items", productClassOptions);
            fields.AddAttribute(43, "DisplayText", "上層分類");
            fields.AddAttribute(44, "ShowLabel", true);
            fields.AddAttribute(45, "Value", ParaentId);
            fields.AddAttribute(46, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ParaentId = value));
            // ValueExpression is passed along with Value and ValueChanged so the bound component
            // can identify the field. The selected string stays in ParaentId until OnSend parses
            // it.
            fields.AddAttribute(47, "ValueExpression", (Expression<Func<string>>)(() => ParaentId));
            fields.CloseComponent();
            fields.AddMarkupContent(48, "\n                \n                ");
            fields.OpenComponent<MudSelect<string>>(49);
            fields.AddAttribute(50, "Label", "區塊");
            fields.AddAttribute(51, "Value", data.SectionTag);
            fields.AddAttribute(52, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.SectionTag = value));
            fields.AddAttribute(53, "ChildContent", (RenderFragment)(sectionItems =>
            {
                sectionItems.OpenComponent<MudSelectItem<string>>(54);
                // "0" is the SectionTag that OnInitialized gives new records.
                sectionItems.AddAttribute(55, "Value", "0");
                sectionItems.AddAttribute(56, "ChildContent", (RenderFragment)(noneText => noneText.AddMarkupContent(57, "不使用")));
                sectionItems.CloseComponent();
                // The options are fetched from the service on each render. The same sequence
                // numbers repeat for every loop item, which is allowed because they mark the
                // source position.
                foreach (var sectionTag in _optionsService.GetSectionTagsForProductClass())
                {
                    sectionItems.OpenComponent<MudSelectItem<string>>(58);
                    sectionItems.AddAttribute(59, "Value", sectionTag.Key);
                    sectionItems.AddAttribute(60, "ChildContent", (RenderFragment)(tagText => tagText.AddContent(61, sectionTag.Value)));
                    sectionItems.CloseComponent();
                }
            }));
            fields.CloseComponent();
            // The banner picker shows only while the section is Banner. Choosing a section
            // re-renders through the ValueChanged callback, so the picker appears or disappears at
            // once. Switching away does not clear StrBannerID.
            if (data.SectionTag == "Banner")
            {
                fields.OpenComponent<MudSelect<string>>(62);
                fields.AddAttribute(63, "Label", "Banner");
                fields.AddAttribute(64, "Value", StrBannerID);
                fields.AddAttribute(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => StrBannerID = value));
                fields.AddAttribute(66, "ChildContent", (RenderFragment)(bannerItems =>
                {
                    foreach (var banner in _optionsService.GetBanners())
                    {
                        bannerItems.OpenComponent<MudSelectItem<string>>(67);
                        // Values are lowercased to match the form OnInitialized gives StrBannerID
                        // from the stored BannerId, so a saved banner shows as selected.
                        bannerItems.AddAttribute(68, "Value", banner.BannerId.ToString().ToLower());
                        bannerItems.AddAttribute(69, "ChildContent", (RenderFragment)(bannerText => bannerText.AddContent(70, banner.BannerName)));
                        bannerItems.CloseComponent();
                    }
                }));
                fields.CloseComponent();
            }
            fields.AddMarkupContent(71, "<br>\n\n                ");
            fields.OpenElement(72, "div");
            fields.AddAttribute(73, "class", "d-flex");
            fields.OpenElement(74, "textarea");
            // This id must match the one OnSend passes to TinyMceGetValue to read the saved
            // content.
            fields.AddAttribute(75, "id", "ProductClassContentString");
            fields.AddAttribute(76, "name", "ProductClassContentString");
            fields.AddAttribute(77, "class", "mceEditor");
            fields.AddAttribute(78, "value", BindConverter.FormatValue(data.ProductClassContentString));
            // The binder writes the textarea value back on change. SetUpdatesAttributeName tells
            // the renderer that the browser updates the value attribute.
            fields.AddAttribute(79, "onchange", EventCallback.Factory.CreateBinder(this, value => data.ProductClassContentString = value, data.ProductClassContentString));
            fields.SetUpdatesAttributeName("value");
            fields.CloseElement();
            fields.CloseElement();
            fields.AddMarkupContent(80, "\n                <br><hr><br>\n                ");
            AddTextField(fields, 81, "SEO標題(建議27個中文字 或是 54個英文字)", data.ProductClassMetaTitle, value => data.ProductClassMetaTitle = value);
            fields.AddMarkupContent(85, "\n                ");
            AddTextField(fields, 86, "SEO關鍵字", data.ProductClassMetaKeyWord, value => data.ProductClassMetaKeyWord = value);
            fields.AddMarkupContent(90, "\n                ");
            AddTextField(fields, 91, "SEO描述(建議75個中文字 或是 150個英文字)", data.ProductClassMetaDesc, value => data.ProductClassMetaDesc = value);
            fields.AddMarkupContent(95, "\n                <br><hr><br>\n                ");
            AddTextField(fields, 96, "社群圖樣", data.ProductClassMetaOGimage, value => data.ProductClassMetaOGimage = value);
            fields.AddMarkupContent(100, "\n                ");
            AddTextField(fields, 101, "社群標題(建議27個中文字 或是 54個英文字)", data.ProductClassMetaOGTitle, value => data.ProductClassMetaOGTitle = value);
            fields.AddMarkupContent(105, "\n                ");
            AddTextField(fields, 106, "社群描述(建議75個中文字 或是 150個英文字)", data.ProductClassMetaOGDesc, value => data.ProductClassMetaOGDesc = value);
            fields.AddMarkupContent(110, "\n                ");
            AddTextField(fields, 111, "FB類型", data.ProductClassMetaOGType, value => data.ProductClassMetaOGType = value);
            fields.AddMarkupContent(115, "\n                ");
            AddTextField(fields, 116, "FB網址", data.ProductClassMetaOGUrl, value => data.ProductClassMetaOGUrl = value);
        }

        /// <summary>
        /// Emits one bound string field using sequence through sequence+3. Each call needs four
        /// free numbers: with a base of 81 the field takes 81 to 84, and the markup after it uses
        /// 85.
        /// </summary>
        private void AddTextField(RenderTreeBuilder fields, int sequence, string label, string value, Action<string> setter)
        {
            fields.OpenComponent<MudTextField<string>>(sequence);
            fields.AddAttribute(sequence + 1, "Label", label);
            fields.AddAttribute(sequence + 2, "Value", value);
            fields.AddAttribute(sequence + 3, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
            fields.CloseComponent();
        }

        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(55);

            // Loading uses the injected shared context; OnSend creates its own context for saving.
            data = _context.ProductClass
                    .Where(e => e.ProductClassId == Id)
                    .FirstOrDefault();

            if (data == null)
            {
                // The next sort value is the highest SortBy among rows of the current culture plus
                // 10. With a highest value of 40 the new class gets 50; with no rows,
                // FirstOrDefault yields 0 and the class gets 10.
                var SortBy = _context.ProductClass
                        .Where(e => e.LCID == CultureInfo.CurrentCulture.LCID)
                        .OrderByDescending(e => e.SortBy)
                        .Select(e => e.SortBy)
                        .FirstOrDefault() + 10;

                // The new record exists only in memory here and is inserted by OnSend, keyed by
                // the Id from the route.
                data = new BrabeTia.Models.Products.ProductClass
                {
                    ProductClassId = Id,
                    SectionTag = "0",
                    ParaentId = Guid.Empty,
                    SortBy = SortBy,
                    LCID = CultureInfo.CurrentCulture.LCID  //先建立當前語系的Data
                };

                ParaentId = Guid.Empty.ToString();
            }
            else
            {
                // The cascader works with strings, so the parent Guid becomes lowercase text. A
                // null parent shows as the empty Guid string.
                if (data.ParaentId != null)
                {
                    ParaentId = data.ParaentId.ToString().ToLower();
                }
                else
                {
                    ParaentId = Guid.Empty.ToString();
                }
            }

            // StrBannerID is set only when the row has a banner; otherwise it stays empty and no
            // banner item is selected.
            if (data.BannerId != null)
            {
                StrBannerID = data.BannerId.Value.ToString().ToLower();
            }

            // The placeholder is added first, and the current culture's classes from the options
            // service follow it.
            productClassOptions.Add(defaultCascaderItem);
            productClassOptions.AddRange(_optionsService.GetProductClassOptions(false, true, CultureInfo.CurrentCulture.LCID));

            base.OnInitialized();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs once, after the textarea exists in the DOM; the unload call comes before the
            // load call.
            if (firstRender)
            {
                await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
                await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
            }
        }

        async Task OnSend()
        {
            // The save uses a fresh context that is disposed when the method ends. Inside this
            // method it shadows the injected _context.
            using var _context = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();
                // The content is read from the editor through JavaScript rather than from the
                // textarea binding, and it overwrites data before the update is built.
                var MceValue = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "ProductClassContentString");

                data.ProductClassContentString = MceValue;

                // When the row is missing, a stub holding only the key, creator, time and culture
                // is inserted and saved first, so the batch update below has a row to match. For
                // an existing row, only the update runs.
                if (_context.ProductClass.Where(e => e.ProductClassId == Id).FirstOrDefault() == null)
                {
                    _context.ProductClass.Add(new BrabeTia.Models.Products.ProductClass
                    {
                        ProductClassId = Id,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LCID = CultureInfo.CurrentCulture.LCID  //先建立當前語系的Data
                    });
                }
                _context.SaveChanges();

                // An empty selection leaves BannerId untouched. A non-empty string that is not a
                // Guid makes Guid.Parse throw, which lands in the catch.
                if (!string.IsNullOrEmpty(StrBannerID))
                {
                    data.BannerId = Guid.Parse(StrBannerID);
                }

                if (!string.IsNullOrEmpty(ParaentId))
                {
                    // The placeholder "0" is not a Guid, so it maps to Guid.Empty instead of being
                    // parsed. Any other value, including the empty-Guid string set in
                    // OnInitialized, goes to Guid.Parse.
                    if (ParaentId != "0")
                    {
                        data.ParaentId = Guid.Parse(ParaentId);
                    }
                    else
                    {
                        data.ParaentId = Guid.Empty;
                    }
                }

                // The Z.EntityFramework.Plus batch Update writes the listed columns to the
                // matching rows without loading them. CreatedBy, CreatedTime and LCID are not
                // listed, so they keep their inserted values.
                _context.ProductClass.Where(e => e.ProductClassId == Id)
                    .Update(e => new BrabeTia.Models.Products.ProductClass
                    {
                        SectionTag = data.SectionTag,
                        IsActive = data.IsActive,
                        SortBy = data.SortBy,
                        ProductClassContentString = data.ProductClassContentString,
                        BannerId = data.BannerId,

                        LastUpdateBy = user.UserInfoId,
                        LastUpdateTime = DateTime.Now,

                        ParaentId = data.ParaentId,
                        ProductClassName = data.ProductClassName,
                        ProductUrlClassName = data.ProductUrlClassName,
                        ProductClassMetaTitle = data.ProductClassMetaTitle,
                        ProductClassMetaDesc = data.ProductClassMetaDesc,
                        ProductClassMetaKeyWord = data.ProductClassMetaKeyWord,
                        ProductClassMetaOGimage = data.ProductClassMetaOGimage,
                        ProductClassMetaOGUrl = data.ProductClassMetaOGUrl,
                        ProductClassMetaOGType = data.ProductClassMetaOGType,
                        ProductClassMetaOGDesc = data.ProductClassMetaOGDesc,
                        ProductClassMetaOGTitle = data.ProductClassMetaOGTitle,

                    });

                await _context.SaveChangesAsync();

                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
            catch (Exception ex)
            {
                // Every failure, from the JavaScript call through the database writes, is logged
                // and reported with the same message box. A stub row saved before the failure
                // stays in the table.
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
        }

        /// <summary>
        /// Copies the name into the meta title, keywords and social title on each name change,
        /// replacing whatever was typed there before. Those fields keep their values only if they
        /// are edited after the name.
        /// </summary>
        protected void OnClassNameChange(string Value)
        {
            data.ProductClassName = Value;
            data.ProductClassMetaTitle = Value;
            data.ProductClassMetaKeyWord = Value;
            data.ProductClassMetaOGTitle = Value;
        }
    }
}
