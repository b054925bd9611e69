/*
 * Adds the account, quick-link, order and Q&A tables to BrabeTiaContext.
 */
using BrabeTia.Models.Core;
using BrabeTia.Models.Orders;
using BrabeTia.Models.WebSites;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context;

public partial class BrabeTiaContext
{
    public DbSet<UserData> UserData { get; set; }
    /// <summary>
    /// Keyed by UserId and ItemId together, so an account holds one row per program.
    /// </summary>
    public DbSet<UserRight> UserRight { get; set; }
    public DbSet<QuickLink> QuickLink { get; set; }
    public DbSet<OrderMaster> OrderMaster { get; set; }
    public DbSet<QAndARecord> QAndARecord { get; set; }
    public DbSet<QAndARecordClass> QAndARecordClass { get; set; }
}
