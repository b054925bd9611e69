using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Products;

/// <summary>
/// A tag (by name) on a bundle.
/// </summary>
public class ProductGroupToTag
{
    [Key]
    public Guid ProductGroupToTagId { get; set; }
    public Guid ProductGroupId { get; set; }
    public string ProductTag { get; set; }
}
