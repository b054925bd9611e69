namespace BrabeTia.Models.Core;

/// <summary>
/// Whether the activity/course module is in use and its rows per page; SettingService stores it
/// as one row.
/// </summary>
public class SignUpSetting
{
    public bool BackUse { get; set; }
    public int PagePerCount { get; set; } = 10;
}
