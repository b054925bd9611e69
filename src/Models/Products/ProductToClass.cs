using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// Links a product to a category; IsExtClass marks the extra (加底層) links.
/// </summary>
public class ProductToClass
{
    [Key]
    public int ProductToClassKey { get; set; }
    public Guid ProductId { get; set; }
    public Guid ProductClassId { get; set; }
    public bool IsExtClass { get; set; }
}
