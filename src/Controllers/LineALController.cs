/*
 * Handles the website half of linking a LINE account to a site user. Login works from the current
 * cookie identity, or redirects to the public login page with a return URL back to itself, while
 * LoginCheck signs in with an account and password. On success each stores a fresh random nonce in
 * the user's UserLinkLine row and gives the view the link token and URL-encoded nonce. LineBotApp
 * later matches that nonce to record the LINE user id.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Service.Core;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog;
using SkiaSharp;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Controllers;

[AllowAnonymous]
public class LineALController : Controller
{
    private IDbContextFactory<BrabeTiaContext> _dbContextFactory;
    private SettingService _settingService;
    private readonly ILogger<LineController> _logger;
    private UserService _userService;
    private UserManager<UserInfo> _userManager;
    private SignInManager<UserInfo> _signInManager;
    private AuthenticationStateProvider _authenticationStateProvider;
    public LineALController(ILogger<LineController> logger, IDbContextFactory<BrabeTiaContext> dbContextFactory, SettingService settingService, UserService userService
        , UserManager<UserInfo> userManager
        , SignInManager<UserInfo> signInManager
        , AuthenticationStateProvider AuthenticationStateProvider
        )     
    {
        _logger = logger;
        _dbContextFactory = dbContextFactory;
        _settingService = settingService;
        _userService = userService;
        _userManager = userManager;
        _signInManager= signInManager;
        _authenticationStateProvider = AuthenticationStateProvider;
    }

    [AllowAnonymous]
    public async Task<IActionResult> Login(string linkToken)
    {
        var context = await _dbContextFactory.CreateDbContextAsync();
        try
            {
                if (this.User.Identity.IsAuthenticated)
                {
                    var nonce = GenerateNonce();
                    var userid = this.User.Claims.Where(x => x.Type == ClaimTypes.NameIdentifier).Select(c => c.Value).FirstOrDefault();
                    // The NameIdentifier claim must hold an integer user id; int.Parse throws on a
                    // missing or non-numeric value.
                    var user = await context.UserInfo.Where(e => e.Id == int.Parse(userid)).FirstOrDefaultAsync();
                    // A row is added only when the user has none; otherwise every existing row for
                    // the user gets the new nonce, so only the latest nonce can match in
                    // LineBotApp.
                    if (!context.UserLinkLine.Where(e => e.UserId == user.UserInfoId).Any())
                    {
                        context.UserLinkLine.Add(new UserLinkLine() { Nonce = nonce, UserId = user.UserInfoId });
                        await context.SaveChangesAsync();
                    }
                    else
                    {
                        // This Z.EntityFramework.Plus batch update runs as SQL right away, so
                        // unlike the insert branch it needs no SaveChangesAsync.
                        context.UserLinkLine.Where(e => e.UserId == user.UserInfoId).Update(e => new UserLinkLine() { Nonce = nonce });
                    }
                    ViewData["linkToken"] = linkToken;
                    // The nonce is 44 Base64 characters and may contain '+', '/' and '=', which
                    // URL encoding escapes.
                    ViewData["nonce"] = HttpUtility.UrlEncode(nonce);

                    return View();
                }
                else
                {
                    // The returnUrl points back to this action carrying the same linkToken.
                    return LocalRedirect("/public/login?returnUrl=/LineAL/Login?linkToken=" + linkToken);
                }
        }
        finally
        {
            context.Dispose();
        }
    }

    public async Task<IActionResult> LoginCheck(string account, string pwd, string linkToken)
    {
        var _req = this.Request.Form;
        UserInfo? check = null;
        // An account containing '@' is looked up as an email address, anything else as a user
        // name.
        if (account.IndexOf("@") > -1) {
            check = await _userManager.FindByEmailAsync(account);
        }
        else
        {
            check = await _userManager.FindByNameAsync(account);
        }

        if (check == null)
        {
            return Content("查無資料");
        }
       
        account = check!.UserName;
        // The cookie is not persistent and failed passwords do not count toward lockout. Any
        // result that is not Succeeded, such as a locked-out or two-factor-required account, gets
        // the failure message.
        var result = await _signInManager.PasswordSignInAsync(account, pwd, false, lockoutOnFailure: false);
        if (result.Succeeded)
        {
            var nonce = GenerateNonce();
            using (var context = _dbContextFactory.CreateDbContext())
            {
                if (!context.UserLinkLine.Where(e => e.UserId == check.UserInfoId).Any())
                {
                    context.UserLinkLine.Add(new UserLinkLine() { Nonce = nonce, UserId = check.UserInfoId });
                    await context.SaveChangesAsync();
                }
                else
                {
                    context.UserLinkLine.Where(e => e.UserId == check.UserInfoId).Update(e => new UserLinkLine() { Nonce = nonce });
                }
            }
                ViewData["linkToken"] = linkToken;
            ViewData["nonce"] = HttpUtility.UrlEncode(nonce);

            return View();
        }
        else
        {
            return Content("登入失敗，請重新連結");
        }
    }

    private string GenerateNonce()
    {
        // Returns 32 bytes from the cryptographic random generator as Base64: 10 full groups of 3
        // bytes plus 2 leftover bytes give 44 characters ending in one '='.
        return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    }
}
