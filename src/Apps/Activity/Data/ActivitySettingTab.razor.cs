/*
 * Lists the setting rows of one activity in a paged grid and lets the user add, edit inline, copy,
 * delete and change the status of each row. The render tree is built by hand, and small helpers
 * emit each cell, button, text field and date picker. ServerReload resolves the activity from its
 * Guid parameter and fetches its rows. Each action writes through its own short-lived database
 * context and then asks the captured table reference to reload. Inline edits change the row object
 * in memory, and only the commit button sends them to the database through SaveOne.
 */
using BrabeTia.Exts;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.SignUp;
using BrabeTia.Shares;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Serilog;
using Z.EntityFramework.Plus;
namespace BrabeTia.Admin.Apps.Activity.Data
{
    public class ActivitySettingTab : BaseComponent
    {
        /// <summary>
        /// Applied to editing cells and input fields so that edited values sit centred.
        /// </summary>
        private const string CenterStyle = "text-align:center";

        /// <summary>
        /// Column captions in display order. RowTemplate emits its cells in this same order and
        /// ColGroup declares eight columns to match, so adding or moving a column means changing
        /// all three together.
        /// </summary>
        private static readonly string[] Headers = { "狀態", "編號", "名稱", "人數上限", "活動日期", "報名起訖", "簽到次數", "操作" };

        /// <summary>
        /// Set by the component reference capture at the end of the table; each action calls
        /// ReloadServerData on it.
        /// </summary>
        protected MudTable<ActivitySetting> table;

        /// <summary>
        /// Follows the table's selected row through SelectedItemChanged. SaveOne reads every value
        /// it writes from this object.
        /// </summary>
        protected ActivitySetting selectedData;

        /// <summary>
        /// Guid of the parent activity. ServerReload and AddItem look the activity up by it to get
        /// the integer ActivityKey that settings rows are filtered and created with.
        /// </summary>
        [Parameter]
        public Guid Id { get; set; }

        [Parameter]
        public Models.SignUp.Activity data { get; set; } = new Models.SignUp.Activity();

        /// <summary>
        /// Sequence numbers are literals so that Blazor's diff can match elements across renders.
        /// Keep them constant and never compute them in loops.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-12");

            builder.OpenComponent<MudButton>(4);
            builder.AddAttribute(5, "Variant", Variant.Filled);
            builder.AddAttribute(6, "Color", Color.Primary);
            // AddItem inserts a blank row under the current activity.
            builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddItem));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(9, "加入項目")));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "<br>");

            builder.OpenComponent<MudTable<ActivitySetting>>(11);
            // The table asks for rows itself through ServerReload when paging changes and whenever
            // ReloadServerData is called.
            builder.AddAttribute(12, "ServerData", new Func<TableState, CancellationToken, Task<TableData<ActivitySetting>>>(ServerReload));
            builder.AddAttribute(13, "ReadOnly", false);
            builder.AddAttribute(14, "FixedHeader", true);
            builder.AddAttribute(15, "Height", "400px");
            // Committing an inline edit runs SaveOne, which persists the selected row.
            builder.AddAttribute(16, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveOne));
            // The selected row is the one being edited inline. SaveOne writes back whatever this
            // holds when the commit button is clicked.
            builder.AddAttribute(17, "SelectedItem", selectedData);
            builder.AddAttribute(18, "SelectedItemChanged", EventCallback.Factory.Create<ActivitySetting>(this, value => selectedData = value));
            // Eight col elements: seven take ten percent each and the last takes the remaining
            // width, which holds the action buttons.
            builder.AddAttribute(19, "ColGroup", (RenderFragment)(b => b.AddMarkupContent(20,
                "<col style=\"width: 10%\"><col style=\"width: 10%\"><col style=\"width: 10%\"><col style=\"width: 10%\">" +
                "<col style=\"width: 10%\"><col style=\"width: 10%\"><col style=\"width: 10%\"><col>")));
            builder.AddAttribute(21, "HeaderContent", (RenderFragment)(b =>
            {
                foreach (var header in Headers)
                {
                    b.OpenComponent<MudTh>(22);
                    b.AddAttribute(23, "ChildContent", (RenderFragment)(c => c.AddContent(24, header)));
                    b.CloseComponent();
                }
            }));
            // Display mode of a row: read-only values in the first seven cells and the action
            // buttons in the last one.
            builder.AddAttribute(25, "RowTemplate", (RenderFragment<ActivitySetting>)(item => b =>
            {
                AddCell(b, "狀態", null, c => c.AddContent(0, item.StatusCodeName));
                AddCell(b, "編號", null, c => c.AddContent(0, item.ActivitySettingNo));
                AddCell(b, "名稱", null, c => c.AddContent(0, item.ActivitySettingName));
                AddCell(b, "人數上限", null, c => c.AddContent(0, item.LimitCount));
                AddCell(b, "活動日期", null, c =>
                {
                    // Dates go through FormatDate, so a missing date shows as blank rather than as
                    // a default date.
                    c.AddContent(0, FormatDate(item.ActivitySDate));
                    c.AddContent(1, "~ ");
                    c.AddContent(2, FormatDate(item.ActivityEDate));
                });
                AddCell(b, "報名起訖", null, c =>
                {
                    c.AddContent(0, FormatDate(item.RegStart));
                    c.AddContent(1, " ~ ");
                    c.AddContent(2, FormatDate(item.RegEnd));
                });
                AddCell(b, "簽到次數", null, c => c.AddContent(0, item.SignTimes));
                AddCell(b, "操作", null, c =>
                {
                    // Each status button passes a fixed code to SetStatus: 2, 1, 3 and 4 in button
                    // order. Copy resets a copied row to 0.
                    AddButton(c, "結束報名", () => SetStatus(item.ActivitySettingId, 2));
                    AddButton(c, "開放報名", () => SetStatus(item.ActivitySettingId, 1));
                    AddButton(c, "課程結束", () => SetStatus(item.ActivitySettingId, 3));
                    AddButton(c, "課程關閉", () => SetStatus(item.ActivitySettingId, 4));
                    // Copy duplicates this row as a new record under the same activity.
                    AddButton(c, "課程複製", () => Copy(item));
                    c.OpenComponent<MudTooltip>(10);
                    c.AddAttribute(11, "Text", "Delete");
                    c.AddAttribute(12, "ChildContent", (RenderFragment)(t =>
                    {
                        t.OpenComponent<MudIconButton>(13);
                        t.AddAttribute(14, "Icon", Icons.Material.Filled.Delete);
                        // The row is removed at once when the icon is clicked; no dialog is shown
                        // first.
                        t.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item)));
                        t.CloseComponent();
                    }));
                    c.CloseComponent();
                });
            }));
            // Edit mode of a row. The status cell stays read-only and there is no action cell, so
            // status changes only through the buttons. Each field's ValueChanged writes straight
            // into the row object.
            builder.AddAttribute(26, "RowEditingTemplate", (RenderFragment<ActivitySetting>)(item => b =>
            {
                AddCell(b, "狀態", CenterStyle, c => c.AddContent(0, item.StatusCodeName));
                // AddTextField infers its type argument from the bound property, so
                // ActivitySettingNo binds as text and LimitCount binds with its own declared type.
                AddCell(b, "編號", CenterStyle, c => AddTextField(c, InputType.Text, item.ActivitySettingNo, value => item.ActivitySettingNo = value));
                AddCell(b, "名稱", CenterStyle, c => AddTextField(c, InputType.Text, item.ActivitySettingName, value => item.ActivitySettingName = value));
                AddCell(b, "人數上限", CenterStyle, c => AddTextField(c, InputType.Number, item.LimitCount, value => item.LimitCount = value));
                AddCell(b, "活動日期", CenterStyle, c =>
                {
                    AddDatePicker(c, item.ActivitySDate, value => item.ActivitySDate = value);
                    c.AddContent(5, " ~ ");
                    AddDatePicker(c, item.ActivityEDate, value => item.ActivityEDate = value);
                });
                AddCell(b, "報名起訖", CenterStyle, c =>
                {
                    AddDatePicker(c, item.RegStart, value => item.RegStart = value);
                    c.AddContent(5, " ~ ");
                    AddDatePicker(c, item.RegEnd, value => item.RegEnd = value);
                });
                AddCell(b, "簽到次數", CenterStyle, c =>
                {
                    c.OpenComponent<MudNumericField<int>>(0);
                    c.AddAttribute(1, "Style", CenterStyle);
                    // The sign-in count is capped at 5 in the editor only. SaveOne stores
                    // whatever value the row holds.
                    c.AddAttribute(2, "Max", 5);
                    c.AddAttribute(3, "Value", item.SignTimes);
                    c.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<int>(this, value => item.SignTimes = value));
                    c.CloseComponent();
                });
            }));
            builder.AddAttribute(27, "PagerContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudTablePager>(28);
                // The page size choices come from the injected options service.
                b.AddAttribute(29, "PageSizeOptions", _optionsService.GetPageCount());
                b.CloseComponent();
            }));
            // table is the handle that every action uses to reload the grid. It stays null until
            // the table has rendered once.
            builder.AddComponentReferenceCapture(30, reference => table = (MudTable<ActivitySetting>)reference);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Null yields an empty string. A value shows as a four-digit year, two-digit month and
        /// two-digit day separated by slashes, and the time of day is dropped.
        /// </summary>
        private static string FormatDate(DateTime? date)
        {
            return date.HasValue ? date.Value.ToString("yyyy/MM/dd") : "";
        }

        /// <summary>
        /// Wraps the content in a MudTd whose DataLabel repeats the column caption. A null style
        /// leaves the Style attribute off, so display cells keep the default look.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, string label, string style, RenderFragment content)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", label);
            if (style != null)
            {
                builder.AddAttribute(2, "Style", style);
            }
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// The callback is created with this component as receiver, so the component re-renders
        /// after the awaited handler finishes.
        /// </summary>
        private void AddButton(RenderTreeBuilder builder, string text, Func<Task> onClick)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(3, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Generic over the bound property's type. The current value is pushed in, and every change
        /// goes back through setValue, which writes to the row being edited.
        /// </summary>
        private void AddTextField<T>(RenderTreeBuilder builder, InputType inputType, T value, Action<T> setValue)
        {
            builder.OpenComponent<MudTextField<T>>(0);
            builder.AddAttribute(1, "InputType", inputType);
            builder.AddAttribute(2, "Style", CenterStyle);
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
            builder.CloseComponent();
        }

        /// <summary>
        /// Binds a nullable date in both directions. Clearing the picker passes null to setDate.
        /// </summary>
        private void AddDatePicker(RenderTreeBuilder builder, DateTime? date, Action<DateTime?> setDate)
        {
            builder.OpenComponent<MudDatePicker>(0);
            builder.AddAttribute(1, "Date", date);
            builder.AddAttribute(2, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, setDate));
            builder.CloseComponent();
        }

        /// <summary>
        /// Works in two steps. First it resolves the activity's integer key from Id through the
        /// injected context. Then it queries that activity's settings without tracking, ordered by
        /// key so that pages stay stable. If no activity has this Id, FirstOrDefault gives 0 and
        /// the grid is filtered on key 0. The requested page is applied by ToMudTableDataAsync
        /// using the table state.
        /// </summary>
        protected async Task<TableData<ActivitySetting>> ServerReload(
            TableState state, CancellationToken token)
        {
            int key = _context.Activity.Where(e => e.ActivityId == Id).Select(e => e.ActivityKey).FirstOrDefault();
            return await _context.ActivitySetting.AsNoTracking().Where(e => e.ActivityKey == key).OrderBy(e => e.ActivitySettingKey).ToMudTableDataAsync(state);
        }



        /// <summary>
        /// The Z.EntityFramework.Plus batch Delete runs as a single statement in the database
        /// without loading the row. The following SaveChanges therefore has no tracked changes from
        /// it.
        /// </summary>
        protected void Delete(ActivitySetting selectItem)
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                context.ActivitySetting
                    .Where(e => e.ActivitySettingKey == selectItem.ActivitySettingKey)
                    .Delete();
                context.SaveChanges();
            }

            table.ReloadServerData();
        }

        /// <summary>
        /// Writes every editable field of selectedData back in one batch Update keyed on
        /// ActivitySettingKey, stamping the current user and time. It then keeps the type-0 link
        /// between this row and its production area in step. A nonzero ProductionAreaKey adds a
        /// link when none of that type exists for this row and area. Zero deletes all of the row's
        /// type-0 links.
        /// </summary>
        protected async Task SaveOne(MouseEventArgs mouseEventArgs)
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                UserInfo user = _userService.getCurrentUser();
                context.ActivitySetting
                    .Where(e => e.ActivitySettingKey == selectedData.ActivitySettingKey)
                    .Update(e => new ActivitySetting
                    {
                        StatusCode = selectedData.StatusCode,
                        ActivitySettingNo = selectedData.ActivitySettingNo,
                        ActivitySettingName = selectedData.ActivitySettingName,
                        ActivitySDate = selectedData.ActivitySDate,
                        ActivityEDate = selectedData.ActivityEDate,
                        LimitCount = selectedData.LimitCount,
                        StartTime = selectedData.StartTime,
                        EndTime = selectedData.EndTime,
                        ProductionAreaKey = selectedData.ProductionAreaKey,
                        RegStart = selectedData.RegStart,
                        RegEnd = selectedData.RegEnd,
                        SignTimes = selectedData.SignTimes,
                        LastUpdateBy = user.UserInfoId,
                        LastUpdateTime = DateTime.Now
                    });

                // A ProductionAreaKey of zero means the row has no production area.
                if (selectedData.ProductionAreaKey != 0)
                {
                    // Only a link to the current area is looked for. Type-0 links of this row to
                    // other areas are not touched on this branch.
                    if (context.ActivityLinkTo.AsNoTracking().Where(e => e.ActivitySettingKey == selectedData.ActivitySettingKey && e.ToKey == selectedData.ProductionAreaKey && e.LinkType == 0).Count() <= 0)
                    {
                        // The new link goes to the end of the area's list, at the highest SortBy
                        // for this ToKey plus 10. With 10 and 20 present, the new link gets 30.
                        // With none, FirstOrDefault returns 0 and the first link gets 10.
                        int sortby = context.ActivityLinkTo.AsNoTracking().Where(e => e.ToKey == selectedData.ProductionAreaKey).OrderByDescending(e => e.SortBy)
                                           .Select(e => e.SortBy).FirstOrDefault() + 10;

                        context.ActivityLinkTo.Add(new ActivityLinkTo()
                        {
                            SortBy = sortby,
                            ActivitySettingKey = selectedData.ActivitySettingKey,
                            ActivityKey = selectedData.ActivityKey,
                            LinkType = 0,
                            ToKey = selectedData.ProductionAreaKey
                        });
                    }

                }
                else
                {
                    // This batch delete runs in the database immediately and does not wait for
                    // SaveChangesAsync.
                    context.ActivityLinkTo.Where(e => e.ActivitySettingKey == selectedData.ActivitySettingKey && e.LinkType == 0).Delete();
                }

                // The batch Update and Delete have already run, so this commits only a link added
                // above.
                await context.SaveChangesAsync();
            }
            await table.ReloadServerData();
        }


        /// <summary>
        /// The parent activity must be saved first. If Id matches no activity, the user is told to
        /// save and nothing is inserted. The new row gets a fresh Guid, audit fields for the
        /// current user, and both activity dates set to today at midnight. All other fields keep
        /// their defaults.
        /// </summary>
        public async Task AddItem()
        {

            using (var context = _dbContextFactory.CreateDbContext())
            {
                UserInfo user = _userService.getCurrentUser();
                Models.SignUp.Activity Activitydata = context.Activity
                    .Where(e => e.ActivityId == Id)
                    .FirstOrDefault();
                if (Activitydata == null)
                {
                    await _dialogService.ShowMessageBox("警告", "請先儲存後再加入項目");
                    return;
               
                }
                context.ActivitySetting.Add(new ActivitySetting
                {
                    ActivityKey = Activitydata.ActivityKey,
                    ActivitySettingId = Guid.NewGuid(),
                    CreatedBy = user.UserInfoId,
                    CreatedTime = DateTime.Now,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    ActivitySDate = DateTime.Now.Date,
                    ActivityEDate = DateTime.Now.Date
                });
                context.SaveChanges();
                // The table reloads so the new row appears. This needs the table reference, which is
                // captured on first render.
                await table.ReloadServerData();
            }
          
        }


        /// <summary>
        /// Matches the row by its Guid rather than by its integer key. It sets only StatusCode and
        /// the audit fields through a batch Update, then reloads the grid. SaveChanges finds
        /// nothing tracked from the batch call.
        /// </summary>
        public async Task SetStatus(Guid ActivitySettingId, int statusCode)
        {
            UserInfo user = _userService.getCurrentUser();
            using (var context = _dbContextFactory.CreateDbContext())
            {
                context.ActivitySetting
                            .Where(e => e.ActivitySettingId == ActivitySettingId)
                            .Update(e => new ActivitySetting
                            {
                                StatusCode = statusCode,
                                LastUpdateBy = user.UserInfoId,
                                LastUpdateTime = DateTime.Now
                            });

                context.SaveChanges();
                await table.ReloadServerData();
            }
        }
        /// <summary>
        /// Loads the source row from the database rather than using the grid's object, so the copy
        /// takes the stored values and not unsaved inline edits. It then clears the key, assigns a
        /// new Guid, prefixes the number, stamps creation and update with the current user and
        /// time, and resets the status to 0 before adding the row. Any exception is logged and
        /// reported in a dialog instead of leaving the handler.
        /// </summary>
        protected async Task Copy(ActivitySetting cloneItem)
        {

            try
            {
                var user = _userService.getCurrentUser();
                using (var context = new BrabeTiaContext(_dbOptions))
                {
                    var guid = Guid.NewGuid();

                    var data = context.ActivitySetting.Where(e => e.ActivitySettingKey == cloneItem.ActivitySettingKey).FirstOrDefault();
                    data.ActivitySettingKey = 0;
                    data.ActivitySettingId = guid;
                    // The fixed prefix goes in front of the source number so the copy can be told
                    // apart in the list.
                    data.ActivitySettingNo = "複製-" + cloneItem.ActivitySettingNo;
                    data.LastUpdateBy = user.UserInfoId;
                    data.CreatedBy = user.UserInfoId;
                    data.CreatedTime = DateTime.Now;
                    data.LastUpdateTime = DateTime.Now;
                    data.StatusCode = 0;
                    context.ActivitySetting.Add(data);
                    await context.SaveChangesAsync();
                    await table.ReloadServerData();
                    return;
                }


            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("失敗", "異動失敗");
                // Re-renders after the failure dialog closes so the page reflects its current
                // state.
                StateHasChanged();

            }

        }

    }
}
