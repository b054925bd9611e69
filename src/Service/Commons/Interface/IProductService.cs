using BrabeTia.Models.Products;

namespace BrabeTia.Service.Commons.Interface;

/// <summary>
/// Product queries of the product pages. The owner of a related-products list is a product, or
/// a bundle (ProductGroup) when isGroup is true.
/// </summary>
public interface IProductService
{
    /// <summary>New, unsaved related rows for the products of the given categories.</summary>
    IEnumerable<ProductsRelated> GetProductsRelatedByClass(Guid id, int key, List<Guid> classIds, bool isGroup);

    /// <summary>New, unsaved related rows for the products carrying the given tags.</summary>
    IEnumerable<ProductsRelated> GetProductsRelatedByTags(Guid id, int key, List<string> tags, bool isGroup);

    /// <summary>The owner's related products with their number and name.</summary>
    IQueryable<ProductsRelated> GetProductsRelatedList(int key, bool isGroup);
}
