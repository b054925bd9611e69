using System.Globalization;

namespace BrabeTia.Service.Commons;

public partial class OptionsService
{
    public IEnumerable<string> GetProductTag()
    {
        using var context = _dbContextFactory.CreateDbContext();
        return context.ProductTag.Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).OrderBy(e => e.ProductTagName).Select(e => e.ProductTagName).ToList();
    }

    public Dictionary<short, string> GetShipType() => new() { [0] = "常溫", [1] = "冷藏", [2] = "冷凍" };

    public List<BootstrapBlazor.Components.CascaderItem> GetProductClassOptions(bool onlyActive, bool isAll, int lcid)
    {
        using var context = _dbContextFactory.CreateDbContext();
        var classes = context.ProductClass.Where(e => e.LCID == lcid && (!onlyActive || e.IsActive)).OrderBy(e => e.SortBy).ToList();
        List<BootstrapBlazor.Components.CascaderItem> Level(Guid? parent) => classes
            .Where(e => (e.ParaentId ?? Guid.Empty) == (parent ?? Guid.Empty))
            .Select(e =>
            {
                var item = new BootstrapBlazor.Components.CascaderItem(e.ProductClassId.ToString(), e.ProductClassName);
                foreach (var child in Level(e.ProductClassId))
                {
                    item.AddItem(child);
                }
                return item;
            }).ToList();
        return Level(null);
    }

    public Dictionary<int, string> GetProductDescType() => new() { [0] = "產品說明", [1] = "規格說明", [2] = "購物須知" };
}
