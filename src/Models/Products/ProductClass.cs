/*
 * Entity Framework model of a category row. Categories form a tree through ParaentId, which points
 * at another row's Guid ProductClassId and not at its int ProductClassKey.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// A product category of one language; ParaentId is the parent's ProductClassId, null at the top.
/// </summary>
public class ProductClass
{
    [Key]
    public int ProductClassKey { get; set; }
    public Guid ProductClassId { get; set; }
    public string ProductClassName { get; set; }
    public string ProductUrlClassName { get; set; }
    public string SectionTag { get; set; }
    public string ProductClassContentString { get; set; }
    public Guid? ParaentId { get; set; }
    /// <summary>
    /// Nullable, so a category that names no banner stores null here.
    /// </summary>
    public Guid? BannerId { get; set; }
    public int SortBy { get; set; }
    public bool IsActive { get; set; }
    public int LCID { get; set; }
    /// <summary>
    /// These Meta fields hold the category page's meta and Open Graph texts, one set per language
    /// row.
    /// </summary>
    public string ProductClassMetaTitle { get; set; }
    public string ProductClassMetaDesc { get; set; }
    public string ProductClassMetaKeyWord { get; set; }
    public string ProductClassMetaOGimage { get; set; }
    public string ProductClassMetaOGUrl { get; set; }
    public string ProductClassMetaOGType { get; set; }
    public string ProductClassMetaOGDesc { get; set; }
    public string ProductClassMetaOGTitle { get; set; }
    /// <summary>
    /// Audit fields record who created and last changed the row, and when.
    /// </summary>
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
