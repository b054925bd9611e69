/*
 * Renders the admin home page: a toolbar that opens the quick-link dialog, the signed-in user's
 * quick-link buttons, stat cards for the online count and active products, the order and product
 * lists, and a paged table of contact-form records filtered by type and reply state. OnInitialized
 * reads order sums, the product count and the quick links from short-lived database contexts, then
 * starts a one-second timer whose ticks re-render the page on the component's dispatcher.
 * BuildRenderTree builds the whole layout in code through small helpers that wrap their output in
 * regions, so sequence numbers stay local to each helper. The contact table asks ServerReload for
 * each page, and closing the quick-link dialog reloads the link buttons.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Core;
using BrabeTia.Models.Options.System;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Commons;
using BrabeTia.Shares.Shared;
using BrabeTia.Shares.List.Orders;
using BrabeTia.Shares.List.Products;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using MudBlazor;
using static MudBlazor.Colors;
using BrabeTia.Models.Orders;

namespace BrabeTia.Admin.Apps.Admin;

/// <summary>
/// The page answers on three routes, including the site root, and only users in the Admin role may
/// open it.
/// </summary>
[Layout(typeof(MainLayout))]
[Route("/Admin/Index")]
[Route("/Admin")]
[Route("/")]
[Authorize(Roles = "Admin")]
public class Index : BaseComponent, IDisposable
{
    protected MudTable<OrderMaster> table;
    [Inject]
    private OnlineState _onlineState { get; set; }
    [Inject]
    private IOptions<SystemColor> _systemColor { get; set; }
    /// <summary>
    /// Copied from the injected options once, in OnInitialized.
    /// </summary>
    private SystemColor SystemColor;
    /// <summary>
    /// Interval is 1000 ms; it only starts ticking once OnInitialized hooks up the handler.
    /// </summary>
    private System.Timers.Timer timer = new System.Timers.Timer(1000);
    /// <summary>
    /// Breadcrumb trail for PageHeader, replaced in OnInitialized by the common service's list for
    /// key 1.
    /// </summary>
    private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
    protected decimal Total { get; set; }
    protected decimal YearTotal { get; set; }
    protected int ProductCount { get; set; }
    protected MudTable<QAndARecord> QAtable;
    protected List<Program> ProgramList = new List<Program>();
    /// <summary>
    /// Each database read opens its own context from the factory and disposes it at the end of the
    /// block, so no context outlives the call.
    /// </summary>
    protected override void OnInitialized()
    {
        using (var context = _dbContextFactory.CreateDbContext())
        {
            // Sums FTotal over orders whose StatusCode is between 0 and 4, both ends included;
            // status 5 or a negative status is left out.
            Total = context.OrderMaster.Where(e => e.StatusCode >= 0 && e.StatusCode <= 4).Select(e => e.FTotal).Sum();
            // Same status filter, limited to orders created in the server's current calendar year.
            YearTotal = context.OrderMaster.Where(e => e.StatusCode >= 0 && e.StatusCode <= 4 && e.CreatedTime.Value.Year == DateTime.Now.Year).Select(e => e.FTotal).Sum();
            ProductCount = context.Product.Where(e => e.IsActive).Count();
            GetQuickLinkList();
            SystemColor = _systemColor.Value;
            items = _commonService.GetBreadcrumbItem(1);
            // Elapsed is raised on a thread-pool thread, not the render thread, so the handler
            // only forwards to OnTimerCallback, which moves the work onto the dispatcher.
            timer.Elapsed += (sender, eventArgs) =>
            {
                OnTimerCallback();
            };
            // Started only after the handler is attached, so no tick is lost before the handler
            // exists.
            timer.Start();
        }
    }

    protected void OnTimerCallback()
    {
        // InvokeAsync runs the lambda on the component's synchronization context; calling
        // StateHasChanged straight from the timer thread would throw.
        InvokeAsync(() =>
        {
            _onlineState.GetCount();
            // Re-renders each second, so the online card shows whatever OnlineCount holds at that
            // moment.
            StateHasChanged();
        });
    }

    // The timer is stopped with the page, or it would keep ticking for a page no longer shown.
    public void Dispose() => timer.Dispose();

    protected void GetQuickLinkList()
    {
        var user = _userService.getCurrentUser();
        // With no current user the method returns early and ProgramList keeps its previous value,
        // which starts as an empty list.
        if (user == null)
        {
            return;
        }
        using (var context = _dbContextFactory.CreateDbContext())
        {
            // Inner-joins the user's QuickLink rows to Program on ProgramId and returns the
            // Program rows ordered by SortBy. A link whose program no longer exists drops out, and
            // two links to the same program give two buttons.
            ProgramList = context.QuickLink.Join(context.Program, a => a.ProgramId, b => b.ProgramId, (a, b) => new { a, b }).Where(e => e.a.UserInfoId == user.UserInfoId).OrderBy(e => e.a.SortBy).Select(e => e.b).ToList();
        }
    }

    protected async Task ShowQuickLinkDialog()
    {
        // Awaiting Result holds the method until the dialog closes, so the reload below sees the
        // links the dialog saved.
        await _dialogService.Show<QuickLInkDialog>("快速連結", new DialogOptions() { CloseButton = true }).Result;
        // The button's EventCallback is bound to this component, so it re-renders once this
        // handler finishes and the new list shows without a manual StateHasChanged.
        GetQuickLinkList();
    }

    /// <summary>
    /// Set once when the component is built, as fourteen digits from year down to second.
    /// </summary>
    private string FileName { get; set; } = DateTime.Now.ToString("yyyyMMddHHmmss");

    #region Layout
    /// <summary>
    /// The layout is built in code. The numbers passed to Open and Add calls are sequence numbers
    /// the renderer uses to match frames between renders, so they must stay fixed for each line of
    /// code, not depend on data.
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
            container.OpenComponent<MudText>(0);
            container.AddAttribute(1, "Typo", Typo.h5);
            container.AddAttribute(2, "Color", Color.Primary);
            container.AddAttribute(3, "Class", "mb-4");
            container.AddAttribute(4, "ChildContent", Text("首頁"));
            container.CloseComponent();
            container.OpenComponent<MudGrid>(5);
            // The grid body lives in BuildGrid, which gets its own builder and therefore its own
            // sequence numbering.
            container.AddAttribute(6, "ChildContent", (RenderFragment)BuildGrid);
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildGrid(RenderTreeBuilder grid)
    {
        grid.OpenComponent<MudItem>(0);
        grid.AddAttribute(1, "xs", 12);
        grid.AddAttribute(2, "Style", "padding:0;");
        grid.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudToolBar>(0);
            item.AddAttribute(1, "ChildContent", (RenderFragment)(toolBar =>
            {
                toolBar.OpenComponent<MudText>(0);
                toolBar.AddAttribute(1, "Typo", Typo.subtitle1);
                toolBar.AddAttribute(2, "Class", "mud-text-secondary mb-n1");
                toolBar.AddAttribute(3, "Style", "margin-right: 5px;");
                toolBar.AddAttribute(4, "ChildContent", Text("自訂顯示區塊"));
                toolBar.CloseComponent();
                toolBar.OpenComponent<MudButton>(5);
                toolBar.AddAttribute(6, "Variant", Variant.Filled);
                toolBar.AddAttribute(7, "Color", Color.Primary);
                toolBar.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowQuickLinkDialog));
                toolBar.AddAttribute(9, "ChildContent", Text("設定"));
                toolBar.CloseComponent();
            }));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        // Half width from the sm breakpoint upward; the nested grid inside holds the quick-link
        // buttons.
        grid.OpenComponent<MudItem>(4);
        grid.AddAttribute(5, "xs", 12);
        grid.AddAttribute(6, "sm", 6);
        grid.AddAttribute(7, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudGrid>(0);
            item.AddAttribute(1, "Spacing", 1);
            item.AddAttribute(2, "Justify", Justify.FlexStart);
            item.AddAttribute(3, "Style", "height: 100%");
            item.AddAttribute(4, "ChildContent", (RenderFragment)BuildQuickLinks);
            item.CloseComponent();
        }));
        grid.CloseComponent();

        // Each region gives BuildStatCard a fresh numbering scope, so the two calls can reuse the
        // same sequence numbers without the renderer confusing their frames.
        grid.OpenRegion(8);
        // The value is passed as a fragment, so OnlineCount is read at render time rather than
        // once when the grid is built.
        BuildStatCard(grid, Icons.Material.Filled.Public, Color.Success, "線上人數", value => value.AddContent(0, _onlineState.OnlineCount));
        grid.CloseRegion();

        grid.OpenRegion(9);
        // N0 adds thousands separators with no decimals, e.g. 1234 shows as "1,234" under an en-US
        // culture.
        BuildStatCard(grid, Icons.Material.Filled.ProductionQuantityLimits, Color.Warning, "總產品項目", value => value.AddContent(0, ProductCount.ToString("N0")));
        grid.CloseRegion();

        // OrderList and ProductsList get no parameters here.
        grid.OpenComponent<OrderList>(10);
        grid.CloseComponent();
        grid.OpenComponent<ProductsList>(11);
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(12);
        grid.AddAttribute(13, "xs", 12);
        grid.AddAttribute(14, "sm", 12);
        grid.AddAttribute(15, "md", 12);
        grid.AddAttribute(16, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(0);
            item.AddAttribute(1, "Elevation", 25);
            item.AddAttribute(2, "Style", "height:100%;");
            item.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(0);
                card.AddAttribute(1, "CardHeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(0);
                    header.AddAttribute(1, "Typo", Typo.h6);
                    header.AddAttribute(2, "ChildContent", Text("聯絡我們表單"));
                    header.CloseComponent();
                }));
                card.CloseComponent();
                card.OpenComponent<MudCardContent>(2);
                card.AddAttribute(3, "Class", "px-0");
                card.AddAttribute(4, "ChildContent", (RenderFragment)BuildQATable);
                card.CloseComponent();
            }));
            item.CloseComponent();
        }));
        grid.CloseComponent();
    }

    private void BuildQuickLinks(RenderTreeBuilder links)
    {
        // Pairs each program with its position so the colour can alternate: index 0 gets Tertiary,
        // 1 gets Primary, 2 Tertiary again.
        foreach (var item in ProgramList.Select((Value, Index) => new { Value, Index }))
        {
            var program = item.Value;
            var color = item.Index % 2 == 0 ? Color.Tertiary : Color.Primary;
            // Every loop pass reuses the same sequence numbers, which is how Blazor expects loops
            // to be written; with no key, the renderer matches buttons by position.
            links.OpenComponent<MudItem>(0);
            links.AddAttribute(1, "xs", 6);
            links.AddAttribute(2, "sm", 3);
            // The lambda closes over this pass's program and color, so each button keeps its own
            // values when the fragment runs later.
            links.AddAttribute(3, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudButton>(0);
                cell.AddAttribute(1, "Href", program.ProgramUrl);
                cell.AddAttribute(2, "Variant", Variant.Filled);
                cell.AddAttribute(3, "Color", color);
                cell.AddAttribute(4, "FullWidth", true);
                cell.AddAttribute(5, "Style", "height:100%;");
                cell.AddAttribute(6, "ChildContent", (RenderFragment)(button => button.AddContent(0, program.ProgramName)));
                cell.CloseComponent();
            }));
            links.CloseComponent();
        }
    }

    /// <summary>
    /// Static and driven only by its arguments, so any card can be added with one call. Widths give
    /// one card per row on xs, two on sm and four from md up.
    /// </summary>
    private static void BuildStatCard(RenderTreeBuilder builder, string icon, Color color, string title, RenderFragment value)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", 12);
        builder.AddAttribute(2, "sm", 6);
        builder.AddAttribute(3, "md", 3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudPaper>(0);
            item.AddAttribute(1, "Elevation", 25);
            item.AddAttribute(2, "Class", "d-flex flex-row pt-6 pb-4");
            item.AddAttribute(3, "Style", "height:100%;");
            item.AddAttribute(4, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudIcon>(0);
                paper.AddAttribute(1, "Icon", icon);
                paper.AddAttribute(2, "Color", color);
                paper.AddAttribute(3, "Class", "mx-4");
                paper.AddAttribute(4, "Style", "width:54px; height:54px;");
                paper.CloseComponent();
                paper.OpenElement(5, "div");
                paper.OpenComponent<MudText>(6);
                paper.AddAttribute(7, "Typo", Typo.subtitle1);
                paper.AddAttribute(8, "Class", "mud-text-secondary mb-n1");
                paper.AddAttribute(9, "ChildContent", Text(title));
                paper.CloseComponent();
                paper.OpenComponent<MudText>(10);
                paper.AddAttribute(11, "Typo", Typo.h5);
                paper.AddAttribute(12, "ChildContent", value);
                paper.CloseComponent();
                paper.CloseElement();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildQATable(RenderTreeBuilder content)
    {
        content.OpenComponent<MudTable<QAndARecord>>(0);
        content.AddAttribute(1, "Height", "300px");
        // MudTable calls ServerReload whenever it needs rows, passing the page, page size and sort
        // label in the TableState; no rows are held in this component.
        content.AddAttribute(2, "ServerData", new Func<TableState, CancellationToken, Task<TableData<QAndARecord>>>(ServerReload));
        content.AddAttribute(3, "Dense", false);
        content.AddAttribute(4, "Hover", true);
        content.AddAttribute(5, "HeaderContent", (RenderFragment)(header =>
        {
            // Only the subject and created-date columns pass a sort label, so only those headers
            // can be clicked to sort; the label reaches ServerReload through the TableState.
            AddHeaderCell(header, 0, "操作", null);
            AddHeaderCell(header, 1, "聯絡主旨", "QATitle");
            AddHeaderCell(header, 2, "聯絡姓名/公司", null);
            AddHeaderCell(header, 3, "連絡電話", null);
            AddHeaderCell(header, 4, "電子郵件", null);
            AddHeaderCell(header, 5, "建立日期", "CreatedTime");
        }));
        // A curried fragment: the table supplies each record, and the inner fragment writes that
        // record's cells.
        content.AddAttribute(6, "RowTemplate", (RenderFragment<QAndARecord>)(record => row =>
        {
            AddCell(row, 0, "操作", cell =>
            {
                cell.OpenComponent<MudButton>(0);
                cell.AddAttribute(1, "Target", "_blank");
                // The view button opens the record's page, built from its QAndARecordId, in a new
                // tab.
                cell.AddAttribute(2, "Href", $"/contactus/data/{record.QAndARecordId}");
                cell.AddAttribute(3, "ChildContent", Text("檢視"));
                cell.CloseComponent();
            });
            AddCell(row, 1, "聯絡主旨", Text(record.QATitle));
            AddCell(row, 2, "聯絡姓名/公司", Text(record.ContactorName));
            AddCell(row, 3, "連絡電話", Text(record.ContactPhone));
            AddCell(row, 4, "電子郵件", Text(record.Email));
            // Formats the creation time as year/month/day and 24-hour time, e.g. "2024/03/05
            // 14:07".
            AddCell(row, 5, "建立日期", Text(record.CreatedTime.Value.ToString("yyyy/MM/dd HH:mm")));
        }));
        content.AddAttribute(7, "PagerContent", (RenderFragment)(pager =>
        {
            pager.OpenComponent<MudTablePager>(0);
            // The pager's page-size choices come from the options service.
            pager.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
            pager.CloseComponent();
        }));
        // Keeps a reference to the rendered table in QAtable once rendering has run, so other code
        // can call into it, for instance to reload it.
        content.AddComponentReferenceCapture(8, reference => QAtable = (MudTable<QAndARecord>)reference);
        content.CloseComponent();
    }

    private static void AddHeaderCell(RenderTreeBuilder builder, int region, string title, string sortLabel)
    {
        // The region lets each column reuse sequence numbers starting at 0 while the region number
        // keeps columns apart.
        builder.OpenRegion(region);
        builder.OpenComponent<MudTh>(0);
        if (sortLabel == null)
        {
            // Without a sort label the header is plain text. The sortable branch uses sequence
            // number 2 rather than 1, so the renderer treats the two shapes as different frames.
            builder.AddAttribute(1, "ChildContent", Text(title));
        }
        else
        {
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<QAndARecord>>(0);
                th.AddAttribute(1, "SortLabel", sortLabel);
                th.AddAttribute(2, "ChildContent", Text(title));
                th.CloseComponent();
            }));
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps a cell in its own region for the same reason as AddHeaderCell. DataLabel is the
    /// heading MudTable shows beside the value when the table collapses into stacked rows on narrow
    /// screens.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int region, string dataLabel, RenderFragment childContent)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "DataLabel", dataLabel);
        builder.AddAttribute(2, "ChildContent", childContent);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// AddContent with a string writes a text node, so any markup in the text is shown as literal
    /// characters.
    /// </summary>
    private static RenderFragment Text(string text) => builder => builder.AddContent(0, text);
    #endregion

    #region Query
    /// <summary>
    /// Builds a query for each page request and awaits the paging call inside the using block, so
    /// the context stays open until that call finishes.
    /// </summary>
    protected async Task<TableData<QAndARecord>> ServerReload(TableState state, CancellationToken token)
    {
        IQueryable<QAndARecord> query = null;
        
        using (var context = _dbContextFactory.CreateDbContext())
        {
            // The class name comes from a correlated subquery. FirstOrDefault gives null when no
            // QAndARecordClass row matches, so such records still appear, just without a class
            // name. Only records with QAType 1 and ReplyType 0 are kept, ordered by ReplayTime.
            query = context.QAndARecord.Select(a => new { a, b = context.QAndARecordClass
            .Where(b1 => b1.QAndARecordClassKey == a.QAndARecordClassKey).Select(b1 => b1.QAndARecordClassName).FirstOrDefault() })
            .Where(e => e.a.QAType == 1 && e.a.ReplyType == 0).OrderBy(e=>e.a.ReplayTime).Select(f => new QAndARecord
                {
                    SexTitle = f.a.SexTitle,
                    ContactorName = f.a.ContactorName,
                    MainQAndARecordKey = f.a.MainQAndARecordKey,
                    PQAndARecordKey = f.a.PQAndARecordKey,
                    QAContent = f.a.QAContent,
                    QATitle = f.a.QATitle,
                    QAType = f.a.QAType,
                    ContactPhone = f.a.ContactPhone,
                    CreatedBy = f.a.CreatedBy,
                    CreatedTime = f.a.CreatedTime,
                    Email = f.a.Email,
                    IsHeader = f.a.IsHeader,
                    LastUpdatedBy = f.a.LastUpdatedBy,
                    LastUpdatedTime = f.a.LastUpdatedTime,
                    ReplayName = f.a.ReplayName,
                    ReplayQAContent = f.a.ReplayQAContent,
                    ReplayTime = f.a.ReplayTime,
                    QAndARecordKey = f.a.QAndARecordKey,
                    QAndARecordClassName = f.b,
                    QAndARecordId = f.a.QAndARecordId,
                });
            await Task.Run(() =>
            {

            });
            // The TableState is passed on to ToMudTableDataAsync, which builds the TableData the
            // table renders.
            return await query.ToMudTableDataAsync(state);
        }
    }
    #endregion
}
