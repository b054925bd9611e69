using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.WebSites;

/// <summary>
/// A file of the media library, stored under wwwroot.
/// </summary>
public class ResourceFiles
{
    [Key]
    public Guid ResourceFilesId { get; set; }
    public string Alt { get; set; }
    public string Title { get; set; }
    public string LoadPath { get; set; }
    public string Extenstion { get; set; }
    public string PureFileName { get; set; }
    public string PureLoadPath { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}
