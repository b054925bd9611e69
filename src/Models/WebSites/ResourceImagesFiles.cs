/*
 * Entity Framework model of a media-library image row holding the file's paths, size, texts and
 * language. FileContent is not marked [NotMapped], so the image's bytes are a column of the row
 * too.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.WebSites;

/// <summary>
/// An image of the media library, stored under wwwroot.
/// </summary>
public class ResourceImagesFiles
{
    [Key]
    public Guid ResourceImagesFilesId { get; set; }
    /// <summary>
    /// ProductId and ProductGroupId are not nullable, so every row holds some value for both.
    /// </summary>
    public Guid ProductId { get; set; }
    public Guid ProductGroupId { get; set; }
    public byte[] FileContent { get; set; }
    public string FileName { get; set; }
    public string Extenstion { get; set; }
    public string ContentType { get; set; }
    public string PureFileName { get; set; }
    public string PureLoadPath { get; set; }
    public string LoadPath { get; set; }
    public string SavePath { get; set; }
    public string Title { get; set; }
    public string Alt { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int LCID { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdatedBy { get; set; }
    public DateTime LastUpdatedTime { get; set; }

    /// <summary>The site-relative prefix of the stored files.</summary>
    [NotMapped]
    public string RealyPath { get; set; } = "/";
}
