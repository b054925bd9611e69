using System.Globalization;

namespace BrabeTia.Service.Commons;

// Temporary: members the products area writes; removed once they are on main.
public partial class OptionsService
{
    public IEnumerable<string> GetProductTag()
    {
        using var context = _dbContextFactory.CreateDbContext();
        return context.ProductTag.Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).OrderBy(e => e.ProductTagName).Select(e => e.ProductTagName).ToList();
    }

    public Dictionary<short, string> GetShipType() => new() { [0] = "常溫", [1] = "冷藏", [2] = "冷凍" };
}
