using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Products;

/// <summary>
/// A spec name (e.g. colour, size) of a category; its products' variants carry a value for it.
/// </summary>
public class Spec
{
    [Key]
    public int SpecKey { get; set; }
    public Guid SpecId { get; set; }
    public string SpecName { get; set; }
    public int ProductClassKey { get; set; }
    public Guid ProductClassId { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
