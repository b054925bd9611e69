/*
 * Serves as the HTTP endpoint for the LINE webhook at api/LineBotWebHook. The constructor reads
 * the channel secret and access token from SettingService. Each call parses the request into
 * webhook events with the secret, builds a messaging client with the token and runs a new
 * LineBotApp over them. Errors are logged and the caller still gets 200 OK.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Service.Core;
using BootstrapBlazor.Components;
using Line.Messaging;
using Line.Messaging.Webhooks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog;
using SkiaSharp;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;

namespace BrabeTia.Admin.Controllers;

[ApiController]
public class LineController : ControllerBase
{
    private string channelSecret { get; set; } = "";
    private string accessToken { get; set; } = "";
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly HttpContext _httpContext;
    private IDbContextFactory<BrabeTiaContext> _dbContextFactory;
    private SettingService _settingService;
    private readonly ILogger<LineController> _logger;

    public LineController(IServiceProvider serviceProvider, ILogger<LineController> logger, IDbContextFactory<BrabeTiaContext> dbContextFactory)
    {
        _httpContextAccessor = serviceProvider.GetRequiredService<IHttpContextAccessor>();
        // The HttpContext is captured in the constructor; this works because a controller instance
        // is created for each request.
        _httpContext = _httpContextAccessor.HttpContext;
        _logger = logger;
        _dbContextFactory = dbContextFactory;
        // GetService returns null when SettingService is not registered, which makes the next line
        // throw during construction.
        _settingService = serviceProvider.GetService<SettingService>();
        var lineSetting = _settingService.GetLineSetting();
        channelSecret = lineSetting.Secret;
        accessToken = lineSetting.Token;
    }

    [Route("api/LineBotWebHook")]
    public async Task<IActionResult> Post()
    {
        try
        {
            // Parse webhook event objects from the HTTP request.
            var events = await _httpContext.Request.GetWebhookEventsAsync(channelSecret) ;

            // Create LineMessagingClient use to reply.
            var lineMessagingClient = new LineMessagingClient(accessToken);

            // Run application with events.
            var app = new LineBotApp(lineMessagingClient, _dbContextFactory, _settingService);
            await app.RunAsync(events);
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, without the stack trace.
            _logger.LogError(ex.Message);
        }
        return Ok();
    }
}
