using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Products;

/// <summary>
/// Links a bundle to a category.
/// </summary>
public class ProductGroupToClass
{
    [Key]
    public int ProductGroupToClassKey { get; set; }
    public Guid ProductGroupId { get; set; }
    public Guid ProductClassId { get; set; }
}
