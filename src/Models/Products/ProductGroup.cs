using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// A product bundle (產品組合) of one language; ProductGroupKey is the database's, ProductGroupId
/// the app's, which its class links, tags, images, descriptions, items and SEO point to.
/// </summary>
public class ProductGroup
{
    [Key]
    public int ProductGroupKey { get; set; }
    public Guid ProductGroupId { get; set; }
    public string ProductGroupNo { get; set; }
    public string ProductGroupName { get; set; }
    public string CleanProductGroupName { get; set; }
    public string ProductClassName { get; set; }
    public int ProductClassKey { get; set; }
    public string ProductGroupDesc { get; set; }
    public string BarCode { get; set; }
    public int ClickedTimes { get; set; }
    public int SortBy { get; set; }
    public bool IsActive { get; set; }
    public bool IsNew { get; set; }
    public bool IsOnSale { get; set; }
    public bool ZeroQtyBuy { get; set; }
    public int LCID { get; set; }
    public decimal SugesstPrice { get; set; }
    public float CostQty { get; set; }
    public float SafeCostQty { get; set; }
    public short ShipType { get; set; }
    public decimal ShipPay { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }

    /// <summary>The category picked in the editor's cascader, as Guid text.</summary>
    [NotMapped]
    public string ProductClassId { get; set; }
    [NotMapped]
    public IEnumerable<string> Tags { get; set; } = new List<string>();
}
