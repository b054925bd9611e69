/*
 * Adds the product, category, tag, stock and resource-file tables to BrabeTiaContext.
 */
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context;

public partial class BrabeTiaContext
{
    public DbSet<Product> Product { get; set; }
    /// <summary>
    /// SeedAsync inserts the default category here at startup when it is missing.
    /// </summary>
    public DbSet<ProductClass> ProductClass { get; set; }
    /// <summary>
    /// Products reach categories and tags only through these link tables.
    /// </summary>
    public DbSet<ProductToClass> ProductToClass { get; set; }
    public DbSet<ProductTag> ProductTag { get; set; }
    public DbSet<ProductToTag> ProductToTag { get; set; }
    public DbSet<ProductStock> ProductStock { get; set; }
    public DbSet<ProductDetail> ProductDetail { get; set; }
    public DbSet<ResourceImagesFiles> ResourceImagesFiles { get; set; }
    public DbSet<ResourceFiles> ResourceFiles { get; set; }
}
