using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// A related product of a product or, when IsGroup, of a bundle (ProductGroup): the owner is
/// ProductId/ProductKey, the related product RelatedProductId. ProductNo and ProductName are
/// the related product's, filled for display.
/// </summary>
public class ProductsRelated
{
    [Key]
    public int ProductsRelatedKey { get; set; }
    public Guid ProductId { get; set; }
    public int ProductKey { get; set; }
    public bool IsGroup { get; set; }
    public Guid RelatedProductId { get; set; }

    [NotMapped]
    public string ProductNo { get; set; }
    [NotMapped]
    public string ProductName { get; set; }
}
