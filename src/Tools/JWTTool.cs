using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using BrabeTia.Models.Core;
using BrabeTia.Models.Others;
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.Tokens;

namespace BrabeTia.Tools;

/// <summary>
/// Issues the API's JSON web tokens: signed with Tokens:Key, issuer Tokens:Issuer, "sid" = the
/// account and one role claim per role of the account's user.
/// </summary>
public class JWTTool
{
    readonly IConfiguration _configuration;
    readonly UserManager<UserInfo> _userManager;

    public JWTTool(IConfiguration configuration, UserManager<UserInfo> userManager)
    {
        _configuration = configuration;
        _userManager = userManager;
    }

    /// <summary>A token lasting Tokens:JwtExpireMinutes.</summary>
    public Task<string> GenerateToken(LoginRequestDTO loginRequestDTO)
    {
        return Generate(loginRequestDTO, DateTime.UtcNow.AddMinutes(Convert.ToInt32(_configuration["Tokens:JwtExpireMinutes"])));
    }

    /// <summary>A token lasting Tokens:JwtRefreshExpireDays, for /api/login/refreshtoken.</summary>
    public Task<string> GenerateRefreshToken(LoginRequestDTO loginRequestDTO)
    {
        return Generate(loginRequestDTO, DateTime.UtcNow.AddDays(Convert.ToInt32(_configuration["Tokens:JwtRefreshExpireDays"])));
    }

    async Task<string> Generate(LoginRequestDTO loginRequestDTO, DateTime expires)
    {
        var account = loginRequestDTO.Account ?? "";
        var claims = new List<Claim> { new Claim("sid", account) };
        var user = account.IndexOf("@") > -1 ? await _userManager.FindByEmailAsync(account) : await _userManager.FindByNameAsync(account);
        if (user != null)
        {
            claims.AddRange((await _userManager.GetRolesAsync(user)).Select(e => new Claim(ClaimTypes.Role, e)));
        }
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_configuration["Tokens:Key"]));
        var token = new JwtSecurityToken(
            issuer: _configuration["Tokens:Issuer"],
            claims: claims,
            expires: expires,
            signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
