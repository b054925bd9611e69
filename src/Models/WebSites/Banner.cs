using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.WebSites;

/// <summary>
/// A banner of the site; a category whose section is "Banner" shows the one it names.
/// </summary>
public class Banner
{
    [Key]
    public Guid BannerId { get; set; }
    public string BannerName { get; set; }
}
