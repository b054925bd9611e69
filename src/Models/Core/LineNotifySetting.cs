namespace BrabeTia.Models.Core;

/// <summary>
/// The LINE Notify tokens of the two people notified; SettingService stores it as one row.
/// </summary>
public class LineNotifySetting
{
    public string Token1 { get; set; }
    public string Token2 { get; set; }
}
