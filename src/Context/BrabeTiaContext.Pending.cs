using BrabeTia.Models.Products;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context;

// Temporary: the products area's DbSet; removed once it is on main.
public partial class BrabeTiaContext
{
    public DbSet<ProductsRelated> ProductsRelated { get; set; }
}
