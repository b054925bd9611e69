/*
 * JSON login endpoints for API clients. UserLogin looks up the account by email or user name and
 * checks the password through ASP.NET Identity. On success it asks JWTTool for an access token and
 * a refresh token, and returns both with their lifetimes from configuration in an APIResult.
 * RefreshToken needs a valid bearer token; it takes the account from the token's "sid" claim and
 * issues a fresh pair the same way.
 */
using System;
using BrabeTia.Models.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;
using BrabeTia.Context;
using BrabeTia.Models.Others;
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using BrabeTia.Tools;
using Microsoft.Extensions.Configuration;

namespace BrabeTia.Admin.Controllers.Api;

[Produces("application/json")]
[Route("api/[controller]")]
[ApiController]
public class ApiLoginController : ControllerBase
{
    private readonly IConfiguration configuration;
    private readonly BrabeTiaContext _context;
    private readonly UserManager<UserInfo> _userManager;
    private readonly SignInManager<UserInfo> _signInManager;

    private readonly JWTTool _jWTTool;
    private int UserID;
    private int TokenVersion;

    public ApiLoginController(
        IConfiguration configuration,
        BrabeTiaContext context,
        UserManager<UserInfo> userManager,
        SignInManager<UserInfo> signInManager,
        JWTTool jWTTool)
    {
        this.configuration = configuration;
        _context = context;
        _userManager = userManager;
        _signInManager = signInManager;
        _jWTTool = jWTTool;
    }

    [AllowAnonymous]
    [HttpPost]
    [Route("/api/login/userlogin")]
    public async Task<IActionResult> UserLogin(LoginRequestDTO loginRequestDTO)
    {
        // Invalid input still gets HTTP 200; the failure is carried only inside the APIResult.
        if (!ModelState.IsValid)
        {
            APIResult aPIResult = APIResultFactory.Build(false, 200, ErrorMessageEnum.InvalidArgument);
            return Ok(aPIResult);
        }

        // 檢查是否為Email
        UserInfo check;
        if(loginRequestDTO.Account.IndexOf("@") > -1)
        {
            check = await _userManager.FindByEmailAsync(loginRequestDTO.Account);
        }
        else
        {
            check = await _userManager.FindByNameAsync(loginRequestDTO.Account);
        }

        // lockoutOnFailure is false, so a wrong password here never counts toward Identity
        // lockout. A null user short-circuits before the password check.
        if (check != null && (await _signInManager.CheckPasswordSignInAsync(check, loginRequestDTO.Password, false)).Succeeded)
        {
            // Tokens are built from the request DTO, so they carry the account text the client
            // typed, not values read from the user record.
            var token = await _jWTTool.GenerateToken(loginRequestDTO);
            var refreshToken = await _jWTTool.GenerateRefreshToken(loginRequestDTO);
            // Convert.ToInt32 turns a missing configuration key into 0, so an absent setting
            // reports a 0 lifetime rather than throwing.
            LoginResponseDTO loginResponseDTO = new()
            {
                Account = loginRequestDTO.Account,
                Id = check.Id,
                Name = loginRequestDTO.Account,
                Token = token,
                TokenExpireMinutes = Convert.ToInt32(configuration["Tokens:JwtExpireMinutes"]),
                RefreshToken = refreshToken,
                RefreshTokenExpireDays = Convert.ToInt32(configuration["Tokens:JwtRefreshExpireDays"])
            };
            APIResult aPIResult = APIResultFactory.Build(true, 200, ErrorMessageEnum.NONE, loginResponseDTO);
            return Ok(aPIResult);
        }
        else
        {
            // An unknown account and a wrong password give the same 400 and message, so the
            // response does not show which one failed.
            APIResult aPIResult = APIResultFactory.Build(false, 400, ErrorMessageEnum.UserOrPasswordFailed);
            return BadRequest(aPIResult);
        }
    }

    [Authorize(AuthenticationSchemes = "Bearer")]
    [Route("/api/login/refreshtoken")]
    [HttpGet]
    public async Task<IActionResult> RefreshToken()
    {
        // The account comes from the "sid" claim. If the claim is absent, Account is null and is
        // passed on to the token generator as null.
        LoginRequestDTO loginRequestDTO = new()
        {
            Account = HttpContext.User.FindFirst("sid")?.Value
        };

        var token = await _jWTTool.GenerateToken(loginRequestDTO);
        LoginResponseDTO loginResponseDTO;
        APIResult aPIResult;
        var refreshToken = await _jWTTool.GenerateRefreshToken(loginRequestDTO);
        // Id is 0 because this path never loads the user; only the claim value identifies the
        // caller.
        loginResponseDTO = new()
        {
            Account = loginRequestDTO.Account,
            Id = 0,
            Name = loginRequestDTO.Account,
            Token = token,
            TokenExpireMinutes = Convert.ToInt32(configuration["Tokens:JwtExpireMinutes"]),
            RefreshToken = refreshToken,
            RefreshTokenExpireDays = Convert.ToInt32(configuration["Tokens:JwtRefreshExpireDays"])
        };
        aPIResult = APIResultFactory.Build(true, 200, ErrorMessageEnum.NONE, loginResponseDTO);
        return Ok(aPIResult);
    }
}
