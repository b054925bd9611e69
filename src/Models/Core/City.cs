using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Core;

/// <summary>
/// A city or county; its zones (Zone) point back to it by CityId and CityKey.
/// </summary>
public class City
{
    [Key]
    public int CityKey { get; set; }
    public Guid CityId { get; set; }
    public string CityName { get; set; }
    public int SortBy { get; set; }
    public bool IsOutlying { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
