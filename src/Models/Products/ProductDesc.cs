/*
 * Entity Framework model of a product description row, tied to its product by both ProductId and
 * ProductKey.
 */
using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Products;

/// <summary>
/// A product's rich-text description of one type (GetProductDescType).
/// </summary>
public class ProductDesc
{
    [Key]
    public int ProductDescKey { get; set; }
    public Guid ProductDescId { get; set; }
    public Guid ProductId { get; set; }
    public int ProductKey { get; set; }
    /// <summary>
    /// DescType tells apart the kinds of description a product can carry.
    /// </summary>
    public int DescType { get; set; }
    public string DescContent { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
