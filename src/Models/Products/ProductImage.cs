using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// Links a media-library image to a product; ImageType 0 is a list image, 1 a display image.
/// The not-mapped fields are filled from ResourceImagesFiles for display.
/// </summary>
public class ProductImage
{
    [Key]
    public int ProductImageKey { get; set; }
    public Guid ProductImageId { get; set; }
    public Guid ProductId { get; set; }
    public int ProductKey { get; set; }
    public Guid ResourceImagesFilesId { get; set; }
    public int ImageType { get; set; }
    public int SortBy { get; set; }
    public bool IsMain { get; set; }

    [NotMapped]
    public string LoadPath { get; set; }
    [NotMapped]
    public byte[] FileContent { get; set; }
    [NotMapped]
    public int LCID { get; set; }
    [NotMapped]
    public string Alt { get; set; }
    [NotMapped]
    public int Height { get; set; }
    [NotMapped]
    public int Width { get; set; }
    [NotMapped]
    public string Title { get; set; }
    [NotMapped]
    public string Extenstion { get; set; }
    [NotMapped]
    public string PureFileName { get; set; }
    [NotMapped]
    public string PureLoadPath { get; set; }
}
