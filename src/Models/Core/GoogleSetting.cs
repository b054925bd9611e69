namespace BrabeTia.Models.Core;

/// <summary>
/// The Google Analytics measurement id (part of AppSetting).
/// </summary>
public class GoogleSetting
{
    public string GA { get; set; }
}
