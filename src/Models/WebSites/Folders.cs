namespace BrabeTia.Models.WebSites;

/// <summary>
/// An item of the media library that FileDialog returns: FolderId is the chosen
/// ResourceImagesFilesId or ResourceFilesId.
/// </summary>
public class Folders
{
    public Guid FolderId { get; set; }
    public string FileName { get; set; }
    public string LoadPath { get; set; }
}
