using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// Links a bundle to a media-library image; ImageType 0 is a list image, 1 a showcase image.
/// The not-mapped fields are copied from the image for display.
/// </summary>
public class ProductGroupImage
{
    [Key]
    public int ProductGroupImageKey { get; set; }
    public Guid ProductGroupImageId { get; set; }
    public Guid ProductGroupId { get; set; }
    public int ProductGroupKey { get; set; }
    public Guid ResourceImagesFilesId { get; set; }
    public int ImageType { get; set; }
    public int SortBy { get; set; }
    public bool IsMain { get; set; }

    [NotMapped]
    public string Alt { get; set; }
    [NotMapped]
    public string Title { get; set; }
    [NotMapped]
    public string LoadPath { get; set; }
    [NotMapped]
    public string PureLoadPath { get; set; }
    [NotMapped]
    public string PureFileName { get; set; }
    [NotMapped]
    public string Extenstion { get; set; }
    [NotMapped]
    public int Width { get; set; }
    [NotMapped]
    public int Height { get; set; }
}
