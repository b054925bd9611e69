namespace BrabeTia.Models.Core;

/// <summary>
/// The titles of the cart, checkout and completion screens (part of AppSetting).
/// </summary>
public class TitleSetting
{
    public string CartTitle1 { get; set; }
    public string CartTitle2 { get; set; }
    public string CartTitle3 { get; set; }
}
