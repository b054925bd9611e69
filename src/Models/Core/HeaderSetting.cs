namespace BrabeTia.Models.Core;

/// <summary>
/// The HTML at the right of the site's header, for guests and for signed-in members (part of AppSetting).
/// </summary>
public class HeaderSetting
{
    public string Right { get; set; }
    public string AuthedRight { get; set; }
}
