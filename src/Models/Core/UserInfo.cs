using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Identity;

namespace BrabeTia.Models.Core;

/// <summary>
/// A back-office account. Identity keys it by int Id; UserInfoId is the app's own key that the
/// pages link to and that other rows store as UserId, CreatedBy and LastUpdateBy.
/// </summary>
public class UserInfo : IdentityUser<int>
{
    public Guid UserInfoId { get; set; }
    public string EmpName { get; set; }
    public string UserNo { get; set; }
    public string JobTitle { get; set; }
    public bool CanLogin { get; set; }
    /// <summary>0 = back-office staff.</summary>
    public int UserType { get; set; }
    /// <summary>Filled by UserService from UserData.UserIconFileName; not stored here.</summary>
    [NotMapped]
    public string UserIconPath { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
