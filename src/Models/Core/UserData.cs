using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Core;

/// <summary>
/// Contact data and photo of a back-office account (UserId = UserInfo.UserInfoId); created on the
/// first save of the contact tab or the first photo upload.
/// </summary>
public class UserData
{
    [Key]
    public Guid UserId { get; set; }
    public string Phone { get; set; }
    public string Address { get; set; }
    /// <summary>The file name under wwwroot/uploads/users; empty when the photo was removed.</summary>
    public string UserIconFileName { get; set; }
}
