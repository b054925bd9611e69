/*
 * Builds and reads related-product rows for an owner, which is a product or, when isGroup is true,
 * a bundle. The two Get...By methods turn product ids, found through category links or tags, into
 * unsaved ProductsRelated rows through NewRelated, each on its own context. GetProductsRelatedList
 * returns a query on the injected context, joined to Product for number and name. isGroup keeps a
 * product's list apart from a bundle's list even when both have the same key.
 */
using BrabeTia.Context;
using BrabeTia.Models.Products;
using BrabeTia.Service.Commons.Interface;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Commons;

/// <summary>
/// Product queries of the product pages.
/// </summary>
public class ProductService : IProductService
{
    readonly BrabeTiaContext _context;
    readonly IDbContextFactory<BrabeTiaContext> _dbContextFactory;

    public ProductService(BrabeTiaContext context, IDbContextFactory<BrabeTiaContext> dbContextFactory)
    {
        _context = context;
        _dbContextFactory = dbContextFactory;
    }

    public IEnumerable<ProductsRelated> GetProductsRelatedByClass(Guid id, int key, List<Guid> classIds, bool isGroup)
    {
        using var context = _dbContextFactory.CreateDbContext();
        // Left as a query so NewRelated can add its filters before anything runs.
        var productIds = context.ProductToClass.Where(e => classIds.Contains(e.ProductClassId)).Select(e => e.ProductId);
        return NewRelated(context, id, key, productIds, isGroup);
    }

    public IEnumerable<ProductsRelated> GetProductsRelatedByTags(Guid id, int key, List<string> tags, bool isGroup)
    {
        using var context = _dbContextFactory.CreateDbContext();
        var productIds = context.ProductToTag.Where(e => tags.Contains(e.ProductTag)).Select(e => e.ProductId);
        return NewRelated(context, id, key, productIds, isGroup);
    }

    // The owner itself and products it already lists are left out.
    static List<ProductsRelated> NewRelated(BrabeTiaContext context, Guid id, int key, IQueryable<Guid> productIds, bool isGroup)
    {
        // Rows the owner already has are matched by key and isGroup, not by owner id.
        var listed = context.ProductsRelated.Where(e => e.ProductKey == key && e.IsGroup == isGroup).Select(e => e.RelatedProductId);
        // Distinct drops products found through several categories or tags, and the first ToList
        // runs the query before the new entities are built in memory. Example: ids P1, P2, P2 for
        // owner P1, which already lists P2, give an empty result.
        return productIds.Distinct().Where(e => e != id && !listed.Contains(e)).ToList()
            .Select(e => new ProductsRelated { ProductId = id, ProductKey = key, IsGroup = isGroup, RelatedProductId = e })
            .ToList();
    }

    public IQueryable<ProductsRelated> GetProductsRelatedList(int key, bool isGroup)
    {
        // The query is returned unexecuted over the scoped context so the caller can filter or
        // page it; the inner join drops related rows whose product no longer exists.
        return from a in _context.ProductsRelated.AsNoTracking()
               join b in _context.Product on a.RelatedProductId equals b.ProductId
               where a.ProductKey == key && a.IsGroup == isGroup
               orderby a.ProductsRelatedKey
               select new ProductsRelated
               {
                   ProductsRelatedKey = a.ProductsRelatedKey,
                   ProductId = a.ProductId,
                   ProductKey = a.ProductKey,
                   IsGroup = a.IsGroup,
                   RelatedProductId = a.RelatedProductId,
                   ProductNo = b.ProductNo,
                   ProductName = b.ProductName,
               };
    }
}
