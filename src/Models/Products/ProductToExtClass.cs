using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Products;

/// <summary>
/// An extra category link of a product, by the product's key.
/// </summary>
public class ProductToExtClass
{
    [Key]
    public int ProductToExtClassKey { get; set; }
    public int ProductKey { get; set; }
}
