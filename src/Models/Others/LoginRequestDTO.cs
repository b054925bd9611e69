using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Others;

/// <summary>
/// The API login's input: the account (user name, or e-mail when it holds "@") and its password.
/// </summary>
public class LoginRequestDTO
{
    [Required]
    public string Account { get; set; }
    [Required]
    public string Password { get; set; }
}
