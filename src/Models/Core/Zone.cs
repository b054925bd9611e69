/*
 * Stores one district row with its postal code and its parent city.
 */
using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Core;

/// <summary>
/// A district of a city, with its postal code.
/// </summary>
public class Zone
{
    [Key]
    public int ZoneKey { get; set; }
    public Guid ZoneId { get; set; }
    public string ZoneName { get; set; }
    /// <summary>
    /// Stored as text, so postal codes keep any leading zeros.
    /// </summary>
    public string Zip { get; set; }
    public bool IsOutlying { get; set; }
    public int SortBy { get; set; }
    /// <summary>
    /// Holds both the City's Guid id and its int key.
    /// </summary>
    public Guid CityId { get; set; }
    public int CityKey { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
