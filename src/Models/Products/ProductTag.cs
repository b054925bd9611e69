using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// A tag name of one language that products and bundles carry.
/// </summary>
public class ProductTag
{
    [Key]
    public int ProductTagKey { get; set; }
    public string ProductTagName { get; set; }
    public int LCID { get; set; }
}
