/*
 * Adds the activity and sign-up tables to the shared BrabeTiaContext.
 */
using BrabeTia.Models.SignUp;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context;

public partial class BrabeTiaContext
{
    /// <summary>
    /// Without a Table attribute, EF names each table after its DbSet property.
    /// </summary>
    public DbSet<Activity> Activity { get; set; }
    public DbSet<ActivityCharge> ActivityCharge { get; set; }
    public DbSet<ActivityImage> ActivityImage { get; set; }
    public DbSet<ActivitySetting> ActivitySetting { get; set; }
    public DbSet<ActivityLinkTo> ActivityLinkTo { get; set; }
    public DbSet<SignUp> SignUp { get; set; }
    public DbSet<SignUpDetail> SignUpDetail { get; set; }
}
