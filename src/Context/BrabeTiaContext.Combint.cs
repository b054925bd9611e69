/*
 * Adds the product bundle (ProductGroup) tables with their link, image, text and SEO tables, plus
 * BannerItem, to BrabeTiaContext.
 */
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context;

public partial class BrabeTiaContext
{
    public DbSet<ProductGroup> ProductGroup { get; set; }
    /// <summary>
    /// SetData reads the first ProductGroupToClass row of a bundle as its class.
    /// </summary>
    public DbSet<ProductGroupToClass> ProductGroupToClass { get; set; }
    public DbSet<ProductGroupToTag> ProductGroupToTag { get; set; }
    public DbSet<ProductGroupImage> ProductGroupImage { get; set; }
    public DbSet<ProductGroupDesc> ProductGroupDesc { get; set; }
    public DbSet<ProductGroupItem> ProductGroupItem { get; set; }
    public DbSet<ProductGroupSeo> ProductGroupSeo { get; set; }
    public DbSet<BannerItem> BannerItem { get; set; }
}
