using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// A tag (by name) on a product.
/// </summary>
public class ProductToTag
{
    [Key]
    public Guid ProductToTagId { get; set; }
    public Guid ProductId { get; set; }
    public string ProductTag { get; set; }
}
