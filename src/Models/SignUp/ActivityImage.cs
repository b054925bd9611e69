/*
 * Entity Framework model of a link between an activity and an image. The mapped columns store only
 * the link, its type, order and main flag, while the [NotMapped] fields hold the image's own data
 * in memory.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.SignUp;

/// <summary>
/// Links an activity to a media-library image (ImageType 0 = list image); the file's fields
/// are filled in for display.
/// </summary>
public class ActivityImage
{
    [Key]
    public int ActivityImageKey { get; set; }
    public Guid ActivityImageId { get; set; }
    public Guid ActivityId { get; set; }
    public int ActivityKey { get; set; }
    public Guid ResourceImagesFilesId { get; set; }
    public int ImageType { get; set; }
    public int SortBy { get; set; }
    public bool IsMain { get; set; }

    /// <summary>
    /// None of these are saved, so after a load they are null or 0 until code fills them from the
    /// image row.
    /// </summary>
    [NotMapped]
    public string Alt { get; set; }
    [NotMapped]
    public string Title { get; set; }
    [NotMapped]
    public string LoadPath { get; set; }
    [NotMapped]
    public string Extenstion { get; set; }
    [NotMapped]
    public string PureFileName { get; set; }
    [NotMapped]
    public string PureLoadPath { get; set; }
    [NotMapped]
    public int Height { get; set; }
    [NotMapped]
    public int Width { get; set; }
}
