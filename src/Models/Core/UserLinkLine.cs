using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Core;

/// <summary>
/// Links a back-office account (UserId = UserInfo.UserInfoId) to a LINE user; Nonce is the
/// account-link nonce LINE sends back when the user confirms.
/// </summary>
public class UserLinkLine
{
    [Key]
    public int UserLinkLineKey { get; set; }
    public Guid UserId { get; set; }
    public string LineUserId { get; set; }
    public string Nonce { get; set; }
}
