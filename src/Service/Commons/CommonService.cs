using MudBlazor;

namespace BrabeTia.Service.Commons;

/// <summary>
/// Helpers shared by the back-office pages.
/// </summary>
public class CommonService
{
    // The page ids the pages pass to GetBreadcrumbItem, with the trail entry each stands for.
    static readonly Dictionary<int, (string Name, string Url)> Trails = new()
    {
        [0] = ("簽到管理", "/signin"),
        [51] = ("帳號設定", "/users"),
        [52] = ("說明管理", "/bk/contentsetting"),
        [53] = ("區域管理", "/options/zones"),
        [55] = ("分類設定", "/productclass"),
        [56] = ("產品項目", "/products"),
        [57] = ("產品組合", "/productcombint"),
        [58] = ("規格設定", "/productclass"),
        [80] = ("全站設定", "/commonsetting"),
        [83] = ("活動/課程", "/activitysetting"),
        [85] = ("活動分類", "/options/ecatalog"),
        [88] = ("產品分類標籤", "/producttags"),
        [99] = ("縣市管理", "/cities"),
        [101] = ("文案管理", "/copywrite"),
    };

    /// <summary>The breadcrumb trail of a page: home, then the page's entry when it has one.</summary>
    public List<BreadcrumbItem> GetBreadcrumbItem(int id)
    {
        var items = new List<BreadcrumbItem> { new BreadcrumbItem("首頁", "/") };
        if (Trails.TryGetValue(id, out var trail))
        {
            items.Add(new BreadcrumbItem(trail.Name, trail.Url));
        }
        return items;
    }

    /// <summary>
    /// The breadcrumb trail of a menu entry of RouteInit: home, then the entry's parents and the
    /// entry itself.
    /// </summary>
    public List<BreadcrumbItem> GetBreadcrumbItemRe(int programId)
    {
        var programs = Admin.RouteInit.GetPrograms();
        var trail = new List<BreadcrumbItem>();
        for (var program = programs.Find(e => e.ProgramId == programId); program != null; program = programs.Find(e => e.ProgramId == program.PProgramId))
        {
            trail.Insert(0, new BreadcrumbItem(program.ProgramName, program.ProgramUrl, string.IsNullOrEmpty(program.ProgramUrl)));
        }
        trail.Insert(0, new BreadcrumbItem("首頁", "/"));
        return trail;
    }
}
