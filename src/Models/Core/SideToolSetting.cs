namespace BrabeTia.Models.Core;

/// <summary>
/// The HTML of the site's side tool bar and of the Facebook chat (part of AppSetting).
/// </summary>
public class SideToolSetting
{
    public string SideToolHtml { get; set; }
    public string FaceBookChatHtml { get; set; }
}
