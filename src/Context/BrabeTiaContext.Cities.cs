/*
 * Adds the city, zone, event-category and copywriting tables to BrabeTiaContext.
 */
using BrabeTia.Models.CMS;
using BrabeTia.Models.Core;
using BrabeTia.Models.Customers;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Context;

public partial class BrabeTiaContext
{
    public DbSet<City> City { get; set; }
    public DbSet<Zone> Zone { get; set; }
    /// <summary>
    /// Zones is a separate table from Zone, with rows of its own.
    /// </summary>
    public DbSet<Zones> Zones { get; set; }
    public DbSet<EventCatalog> EventCatalog { get; set; }
    public DbSet<CopyWriting> CopyWriting { get; set; }
}
