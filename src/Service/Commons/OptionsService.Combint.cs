/*
 * Reads the lookups for building product combinations: the categories of a language, the products
 * linked to a category, and the variants of a product, each sorted by SortBy on a fresh untracked
 * context.
 */
using BrabeTia.Models.Products;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Commons;

public partial class OptionsService
{
    public IEnumerable<ProductClass> GetProductClasses(Guid? parentId, int lcid)
    {
        using var context = _dbContextFactory.CreateDbContext();
        // A null parentId returns every category of the language; otherwise only direct children
        // are returned, and Guid.Empty selects those stored with an empty parent.
        return context.ProductClass.AsNoTracking()
            .Where(e => e.LCID == lcid && (parentId == null || e.ParaentId == parentId))
            .OrderBy(e => e.SortBy).ToList();
    }

    public List<Product> GetProducts(int productClassKey)
    {
        using var context = _dbContextFactory.CreateDbContext();
        var classId = context.ProductClass.Where(e => e.ProductClassKey == productClassKey).Select(e => e.ProductClassId);
        // classId and productIds stay unexecuted queries, so the lookup runs as one SQL statement
        // with nested IN subqueries.
        var productIds = context.ProductToClass.Where(e => classId.Contains(e.ProductClassId)).Select(e => e.ProductId);
        return context.Product.AsNoTracking().Where(e => productIds.Contains(e.ProductId))
            .OrderBy(e => e.SortBy).ToList();
    }

    public List<ProductDetail> GetProductDetails(int productKey)
    {
        using var context = _dbContextFactory.CreateDbContext();
        return context.ProductDetail.AsNoTracking().Where(e => e.ProductKey == productKey)
            .OrderBy(e => e.SortBy).ToList();
    }
}
