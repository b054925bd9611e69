/*
 * Adds the product spec and site banner tables to BrabeTiaContext.
 */
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context;

public partial class BrabeTiaContext
{
    public DbSet<Spec> Spec { get; set; }
    public DbSet<Banner> Banner { get; set; }
}
