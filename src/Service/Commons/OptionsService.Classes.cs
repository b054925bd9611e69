/*
 * Builds one language's category tree for a cascader. The categories are loaded once in SortBy
 * order, optionally with inactive ones; the roots become items, and AddChildren then walks the
 * same list recursively to hang each child under the item whose Value equals its parent id. The
 * banner lookups beside it read the Banner table by name.
 */
using BootstrapBlazor.Components;
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Commons;

public partial class OptionsService
{
    public List<CascaderItem> GetProductClassOptions(bool onlyTop, bool withInactive, int lcid)
    {
        using var context = _dbContextFactory.CreateDbContext();
        var classes = context.ProductClass.AsNoTracking()
            .Where(e => e.LCID == lcid && (withInactive || e.IsActive))
            .OrderBy(e => e.SortBy).ToList();
        // Roots are categories whose parent is null or Guid.Empty, the value CopyProductClass
        // gives copies whose parent was not copied.
        var top = classes.Where(e => e.ParaentId == null || e.ParaentId == Guid.Empty).Select(e => ToItem(e)).ToList();
        if (!onlyTop)
        {
            AddChildren(top, classes);
        }
        return top;
    }

    static CascaderItem ToItem(ProductClass data) => new CascaderItem(data.ProductClassId.ToString(), data.ProductClassName);

    // Hangs each category under its parent's item, level by level.
    static void AddChildren(IEnumerable<CascaderItem> parents, List<ProductClass> classes)
    {
        foreach (var parent in parents)
        {
            // Children are matched by comparing the parent Guid's text with the item Value that
            // ToItem set from ProductClassId.ToString(); a null ParaentId gives an empty string
            // and matches no item.
            foreach (var child in classes.Where(e => e.ParaentId.ToString() == parent.Value))
            {
                parent.AddItem(ToItem(child));
            }
            // Recursion ends at items that gained no children, since their Items are empty.
            AddChildren(parent.Items, classes);
        }
    }

    public Dictionary<string, string> GetSectionTagsForProductClass() => new() { ["Banner"] = "Banner" };

    public List<Banner> GetBanners()
    {
        using var context = _dbContextFactory.CreateDbContext();
        return context.Banner.AsNoTracking().OrderBy(e => e.BannerName).ToList();
    }
}
