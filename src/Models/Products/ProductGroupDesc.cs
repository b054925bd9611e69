using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Products;

/// <summary>
/// An HTML description of a bundle; DescType 0 is the description, 1 the spec, 2 the size chart.
/// </summary>
public class ProductGroupDesc
{
    [Key]
    public int ProductGroupDescKey { get; set; }
    public Guid ProductGroupDescId { get; set; }
    public Guid ProductGroupId { get; set; }
    public int ProductGroupKey { get; set; }
    public int DescType { get; set; }
    public string DescContent { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
