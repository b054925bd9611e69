using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Customers;

/// <summary>
/// A zone of the options list, kept apart from the cities' zones.
/// </summary>
public class Zones
{
    [Key]
    public int ZoneKey { get; set; }
    public string ZoneName { get; set; }
    public int SortBy { get; set; }
}
