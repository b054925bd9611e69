using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products;

/// <summary>
/// Links a media-library file to a product; FileType 0 is a plain file, 1 a catalogue.
/// The not-mapped fields are filled from ResourceFiles for display.
/// </summary>
public class ProductFile
{
    [Key]
    public int ProductFileKey { get; set; }
    public Guid ProductFileId { get; set; }
    public Guid ProductId { get; set; }
    public int ProductKey { get; set; }
    public Guid ResourceFilesId { get; set; }
    public int FileType { get; set; }
    public int SortBy { get; set; }
    public bool IsMain { get; set; }

    [NotMapped]
    public string Alt { get; set; }
    [NotMapped]
    public int Height { get; set; }
    [NotMapped]
    public int Width { get; set; }
    [NotMapped]
    public string LoadPath { get; set; }
    [NotMapped]
    public string Title { get; set; }
    [NotMapped]
    public string Extenstion { get; set; }
    [NotMapped]
    public string PureFileName { get; set; }
    [NotMapped]
    public string PureLoadPath { get; set; }
}
