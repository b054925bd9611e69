namespace BrabeTia.Service.Commons;

/// <summary>
/// Image helpers for uploads.
/// </summary>
public class ImageService
{
}
