using System.Globalization;
using BootstrapBlazor.Components;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Commons;

// Temporary: members the products and categories areas write; removed once they are on main.
public partial class OptionsService
{
    public List<CascaderItem> GetProductClassOptions(bool onlyTop, bool withInactive, int lcid)
    {
        using var context = _dbContextFactory.CreateDbContext();
        return context.ProductClass.AsNoTracking().Where(e => e.LCID == lcid).OrderBy(e => e.SortBy).ToList()
            .Select(e => new CascaderItem(e.ProductClassId.ToString(), e.ProductClassName)).ToList();
    }

    public IEnumerable<string> GetProductTag()
    {
        using var context = _dbContextFactory.CreateDbContext();
        return context.ProductTag.Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).OrderBy(e => e.ProductTagName).Select(e => e.ProductTagName).ToList();
    }

    public Dictionary<short, string> GetShipType() => new() { [0] = "常溫", [1] = "冷藏", [2] = "冷凍" };
}
