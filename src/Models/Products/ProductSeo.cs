/*
 * Entity Framework model of a product's SEO row, linked to the product by ProductId and
 * ProductKey.
 */
using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Products;

/// <summary>
/// The SEO and social (OG) meta fields of a product.
/// </summary>
public class ProductSeo
{
    /// <summary>
    /// The primary key is the int ProductSeoKey and ProductSeoId is a plain column, unlike
    /// ProductGroupSeo, whose Guid is the key.
    /// </summary>
    [Key]
    public int ProductSeoKey { get; set; }
    public Guid ProductSeoId { get; set; }
    public Guid ProductId { get; set; }
    public int ProductKey { get; set; }
    public string ProductMetaTitle { get; set; }
    public string ProductMetaKeyWord { get; set; }
    public string ProductMetaDesc { get; set; }
    public string ProductMetaOGTitle { get; set; }
    public string ProductMetaOGimage { get; set; }
    public string ProductMetaOGDesc { get; set; }
    public string ProductMetaOGType { get; set; }
    public string ProductMetaOGUrl { get; set; }
}
