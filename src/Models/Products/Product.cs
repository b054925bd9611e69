/*
 * Entity Framework model of a product row. Every property maps to a column except the three marked
 * [NotMapped], which exist only in memory and are neither loaded nor saved.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// A product of one language (LCID); ProductKey is the database's, ProductId the app's.
/// </summary>
public class Product
{
    /// <summary>
    /// [Key] makes the int ProductKey the primary key, so EF tracks, updates and deletes rows by it
    /// and not by ProductId.
    /// </summary>
    [Key]
    public int ProductKey { get; set; }
    public Guid ProductId { get; set; }
    public string ProductNo { get; set; }
    public string ProductName { get; set; }
    public string UrlProductName { get; set; }
    public string CleanProductName { get; set; }
    public string ProductClassName { get; set; }
    public int ProductClassKey { get; set; }
    public int ClickedTimes { get; set; }
    public int SortBy { get; set; }
    public bool IsActive { get; set; }
    public int LCID { get; set; }
    /// <summary>
    /// Prices are decimal so amounts stay exact, while quantity fields such as SafeCostQty are
    /// float.
    /// </summary>
    public decimal SugesstPrice { get; set; }
    public decimal StandardPrice { get; set; }
    public float SafeCostQty { get; set; }
    public bool EnableSpec { get; set; }
    public bool IsOnSale { get; set; }
    public bool IsNew { get; set; }
    public bool ZeroQtyBuy { get; set; }
    public short ShipType { get; set; }
    public string ProductDesc { get; set; }
    public string BarCode { get; set; }
    public string QRCode { get; set; }
    public string SpecInfo { get; set; }
    public string InfoIamge { get; set; }
    public string VideoUrl { get; set; }
    public string ShowImage { get; set; }
    /// <summary>
    /// Nullable, so a product can be saved without a shipping resource.
    /// </summary>
    public Guid? ShipResourceId { get; set; }
    public string ShipWays { get; set; }
    public bool NoThisPrd { get; set; }
    public int NoThisPrdDays { get; set; }
    public string NoThisPrdDesc { get; set; }
    public decimal ShipPay { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }

    /// <summary>The category picked in the editor's cascader, as Guid text.</summary>
    [NotMapped]
    public string ProductClassId { get; set; }
    /// <summary>
    /// Not stored, so it reads as 0 after a load until code sets it.
    /// </summary>
    [NotMapped]
    public float StockQty { get; set; }
    /// <summary>
    /// Starts as an empty list, so it can be enumerated without a null check; EF never fills it.
    /// </summary>
    [NotMapped]
    public IEnumerable<string> Tags { get; set; } = new List<string>();
}
