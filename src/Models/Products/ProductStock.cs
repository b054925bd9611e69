using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// The stock of a product or variant number in one warehouse ("0000").
/// </summary>
public class ProductStock
{
    [Key]
    public int ProductStockKey { get; set; }
    public string ProductNo { get; set; }
    public string WareHourseNo { get; set; }
    public float CostQty { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
