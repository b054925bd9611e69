using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Core;

/// <summary>
/// One stored settings object (AppSetting, LineNotifySetting, ...), kept as JSON under its name.
/// </summary>
public class SettingRecord
{
    [Key]
    public string SettingName { get; set; }
    public string SettingValue { get; set; }
}
