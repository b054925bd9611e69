using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.WebSites;

/// <summary>
/// A banner of one page group (SysEnum.PageGroupType): a media-library image with its title,
/// link and place in the order.
/// </summary>
public class BannerItem
{
    [Key]
    public Guid BannerItemId { get; set; }
    public int PageGroupType { get; set; }
    public Guid ResourceImagesFilesId { get; set; }
    public string LoadPath { get; set; }
    public string Title { get; set; }
    public string LinkUrl { get; set; }
    public int SortBy { get; set; }
}
