/*
 * Supplies product option lists: tag names read for the current culture, and fixed ship and
 * description types.
 */
using System.Globalization;

namespace BrabeTia.Service.Commons;

public partial class OptionsService
{
    public IEnumerable<string> GetProductTag()
    {
        using var context = _dbContextFactory.CreateDbContext();
        // CultureInfo.CurrentCulture is read when the query runs, so the tags follow the culture
        // of the calling thread.
        return context.ProductTag.Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).OrderBy(e => e.ProductTagName).Select(e => e.ProductTagName).ToList();
    }

    public Dictionary<short, string> GetShipType() => new() { [0] = "常溫", [1] = "冷藏", [2] = "冷凍" };

    public Dictionary<int, string> GetProductDescType() => new() { [0] = "產品說明", [1] = "規格說明", [2] = "購物須知" };
}
