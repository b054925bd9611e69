using BrabeTia.Models.Core;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context;

/// <summary>
/// The back office's database. Each entity states its key with [Key]; entities carry no
/// navigations, so no foreign keys are enforced (the pages delete parents first and store 0 keys).
/// </summary>
public partial class BrabeTiaContext : IdentityDbContext<UserInfo, IdentityRole<int>, int>
{
    public BrabeTiaContext(DbContextOptions<BrabeTiaContext> options) : base(options)
    {
    }

    public DbSet<UserInfo> UserInfo { get; set; }
    public DbSet<Program> Program { get; set; }
    public DbSet<SettingRecord> SettingRecord { get; set; }
    public DbSet<UserLinkLine> UserLinkLine { get; set; }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);
        builder.Entity<UserInfo>().HasIndex(e => e.UserInfoId).IsUnique();
    }
}
