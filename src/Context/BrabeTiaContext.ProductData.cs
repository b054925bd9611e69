/*
 * Adds the tables that hang off a product: price and spec extensions, extra classes, images,
 * files, descriptions, SEO and related products.
 */
using BrabeTia.Models.Products;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context;

public partial class BrabeTiaContext
{
    public DbSet<ProducePriceSpecExt> ProducePriceSpecExt { get; set; }
    public DbSet<ProductToExtClass> ProductToExtClass { get; set; }
    /// <summary>
    /// Images and files of a product each have a table of their own.
    /// </summary>
    public DbSet<ProductImage> ProductImage { get; set; }
    public DbSet<ProductFile> ProductFile { get; set; }
    public DbSet<ProductDesc> ProductDesc { get; set; }
    public DbSet<ProductSeo> ProductSeo { get; set; }
    public DbSet<ProductsRelated> ProductsRelated { get; set; }
}
