using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Models.Core;

/// <summary>
/// What an account (UserId = UserInfo.UserInfoId) may do with a menu program (ItemId =
/// Program.ProgramId): IsEnter 可用, IsEdit 可編輯.
/// </summary>
[PrimaryKey(nameof(UserId), nameof(ItemId))]
public class UserRight
{
    public Guid UserId { get; set; }
    public int ItemId { get; set; }
    public bool IsEnter { get; set; }
    public bool IsEdit { get; set; }
    /// <summary>The program's name, for display.</summary>
    [NotMapped]
    public string ItemName { get; set; }
}
