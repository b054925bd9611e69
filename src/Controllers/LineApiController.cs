/*
 * Receives LINE webhook calls through the isRock LineBot base class and answers only the first
 * event of each call. A GET endpoint also pushes a fixed text message to one fixed user. The
 * constructor sets ChannelAccessToken, which ReplyMessage and PushMessage both use.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Service.Core;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog;
using SkiaSharp;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using isRock.LineBot;
namespace BrabeTia.Admin.Controllers;

[Obsolete]
public class LineApiController : LineWebHookControllerBaseExt
{
    public LineApiController()
    {
        ChannelAccessToken = "YOUR_CHANNEL_ACCESS_TOKEN";
        
    }
   

    [Route("api/LineBotWebHook2")]
    [HttpPost]
    public IActionResult POST()
    {
        //取得Line Event
        var LineEvent = this.ReceivedMessage.events.FirstOrDefault();
        try
        {
            //配合Line verify 
            if (LineEvent == null) return Ok();
            if (LineEvent.replyToken == "00000000000000000000000000000000") return Ok();

            //回覆User訊息
            this.ReplyMessage(LineEvent.replyToken, "");
        }
        catch(Exception ex)
        {
            // A failure is reported back to the sender by replying with the exception message on
            // the same reply token.
            this.ReplyMessage(LineEvent.replyToken, ex.Message);
        }

        // Both the normal and the error path end with 200 OK.
        return Ok();
    }

    [Route("api/TestSend")]
    [HttpGet]
    public IActionResult TestSend()
    {
        isRock.LineBot.Utility.PushMessage("U0123456789abcdef0123456789abcdef", "test", this.ChannelAccessToken);
        return Ok();
    }
    private string GenerateNonce()
    {
        return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    }
}
