using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// A variant of a product, with its own serial number, prices and spec values.
/// </summary>
public class ProductDetail
{
    [Key]
    public int ProductDetailKey { get; set; }
    public Guid ProductDetailId { get; set; }
    public Guid ProductId { get; set; }
    public int ProductKey { get; set; }
    public string ProductSerNo { get; set; }
    public string ProductExtName { get; set; }
    public string CSSColor { get; set; }
    public string ColorDesc { get; set; }
    public string Size { get; set; }
    public int SortBy { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; }
    public decimal StandardPrice { get; set; }
    public decimal SugesstPrice { get; set; }
    public float SafeCostQty { get; set; }
    public int ProductImageKey { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }

    /// <summary>The variant's spec values, one per spec of the category.</summary>
    [NotMapped]
    public List<ProducePriceSpecExt> subData { get; set; } = new List<ProducePriceSpecExt>();
    /// <summary>The stock of ProductSerNo.</summary>
    [NotMapped]
    public float StockQty { get; set; }
    /// <summary>The address of the image chosen by ProductImageKey.</summary>
    [NotMapped]
    public string PureFileName { get; set; }
}
