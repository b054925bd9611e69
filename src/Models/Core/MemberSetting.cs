namespace BrabeTia.Models.Core;

/// <summary>
/// The member centre's texts (part of AppSetting).
/// </summary>
public class MemberSetting
{
    public string MemberCenterOrderContent { get; set; }
    public string MemberCenterNoOrderString { get; set; }
}
