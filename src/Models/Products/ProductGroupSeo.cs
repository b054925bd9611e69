/*
 * Entity Framework model of one bundle's SEO row, joined to the bundle by both ProductGroupId and
 * ProductGroupKey.
 */
using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Products;

/// <summary>
/// The meta and Open Graph texts of a bundle's page.
/// </summary>
public class ProductGroupSeo
{
    /// <summary>
    /// Here the primary key is the Guid itself, and there is no int key column.
    /// </summary>
    [Key]
    public Guid ProductGroupSeoId { get; set; }
    public Guid ProductGroupId { get; set; }
    public int ProductGroupKey { get; set; }
    public string ProductMetaTitle { get; set; }
    public string ProductMetaKeyWord { get; set; }
    public string ProductMetaDesc { get; set; }
    public string ProductMetaOGTitle { get; set; }
    public string ProductMetaOGType { get; set; }
    public string ProductMetaOGUrl { get; set; }
    public string ProductMetaOGimage { get; set; }
    public string ProductMetaOGDesc { get; set; }
}
