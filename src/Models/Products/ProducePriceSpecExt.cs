using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Products;

/// <summary>
/// The value a variant (ProductDetail) gives one spec (Spec) of its product's category.
/// </summary>
public class ProducePriceSpecExt
{
    [Key]
    public int ProducePriceSpecExtKey { get; set; }
    public Guid SpecId { get; set; }
    public Guid ProductId { get; set; }
    public Guid ProductClassId { get; set; }
    public Guid ProductDetailId { get; set; }
    public string ProducePriceSpecExtValue { get; set; }
}
