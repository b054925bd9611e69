namespace BrabeTia.Models.ViewModel;

/// <summary>
/// A file made for download: the pages hand FileName and FileData to the JS saveAsFile.
/// </summary>
public class ViewExportFile
{
    public string FileName { get; set; }
    public byte[] FileData { get; set; }
}
