using BrabeTia.Models.Core;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Admin.Controllers;

/// <summary>
/// The back office's sign-in page; the cookie scheme sends visitors here with returnUrl.
/// </summary>
[Route("public")]
public class PublicController : Controller
{
    readonly SignInManager<UserInfo> _signInManager;

    public PublicController(SignInManager<UserInfo> signInManager)
    {
        _signInManager = signInManager;
    }

    [HttpGet("login")]
    public IActionResult Login(string returnUrl)
    {
        ViewData["returnUrl"] = returnUrl;
        return View();
    }

    /// <summary>Signs in by account or e-mail; a wrong pair shows the form again with a message.</summary>
    [HttpPost("login")]
    public async Task<IActionResult> Login(string account, string password, string returnUrl)
    {
        var users = _signInManager.UserManager.Users;
        var user = string.IsNullOrEmpty(account) ? null
            : await users.FirstOrDefaultAsync(e => account.Contains("@") ? e.Email == account : e.UserName == account);
        if (user != null && !string.IsNullOrEmpty(password))
        {
            var result = await _signInManager.PasswordSignInAsync(user, password, false, false);
            if (result.Succeeded)
            {
                return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
            }
        }
        ViewData["returnUrl"] = returnUrl;
        ViewData["message"] = "帳號或密碼錯誤";
        return View();
    }
}
