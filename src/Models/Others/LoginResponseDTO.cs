namespace BrabeTia.Models.Others;

/// <summary>
/// The API login's answer: the account, its tokens and how long each one lasts.
/// </summary>
public class LoginResponseDTO
{
    public string Account { get; set; }
    public int Id { get; set; }
    public string Name { get; set; }
    public string Token { get; set; }
    public int TokenExpireMinutes { get; set; }
    public string RefreshToken { get; set; }
    public int RefreshTokenExpireDays { get; set; }
}
