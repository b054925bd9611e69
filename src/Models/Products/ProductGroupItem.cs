using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Products;

/// <summary>
/// A product (or one of its variants) in a bundle, with the name, number, colour, size and price
/// copied when it was added.
/// </summary>
public class ProductGroupItem
{
    [Key]
    public int ProductGroupItemKey { get; set; }
    public Guid ProductGroupItemId { get; set; }
    public Guid ProductGroupId { get; set; }
    public int ProductGroupKey { get; set; }
    public Guid ProductId { get; set; }
    public int ProductKey { get; set; }
    public Guid ProductDetailId { get; set; }
    public int ProductDetailKey { get; set; }
    public string ProductName { get; set; }
    public string ProductSerNo { get; set; }
    public string CSSColor { get; set; }
    public string ColorDesc { get; set; }
    public string Size { get; set; }
    public decimal CostPrice { get; set; }
    public int Qty { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
