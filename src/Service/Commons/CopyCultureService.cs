namespace BrabeTia.Service.Commons;

/// <summary>
/// Copies rows of one language to another.
/// </summary>
public class CopyCultureService
{
}
