using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.CMS;

/// <summary>
/// A category of events (activities and courses).
/// </summary>
public class EventCatalog
{
    [Key]
    public int EventCatalogKey { get; set; }
    public string EventCatalogName { get; set; }
    public int? Sort { get; set; }
}
