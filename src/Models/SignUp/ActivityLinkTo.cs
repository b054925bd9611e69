using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.SignUp;

/// <summary>
/// Links a session to another item: LinkType 0 links it to its production area (ToKey).
/// </summary>
public class ActivityLinkTo
{
    [Key]
    public int ActivityLinkToKey { get; set; }
    public int ActivitySettingKey { get; set; }
    public int ActivityKey { get; set; }
    public int ToKey { get; set; }
    public int LinkType { get; set; }
    public int SortBy { get; set; }
}
