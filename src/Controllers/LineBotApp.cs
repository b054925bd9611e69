/*
 * Handles LINE webhook events for account linking once LineController passes them to RunAsync. A
 * Link postback issues a link token for the sender and replies with the site's LineAL/Login
 * address carrying it. After the user signs in there and LINE reports a successful link, the
 * returned nonce selects the UserLinkLine row whose LINE user id is filled in. An UnLink postback
 * deletes the sender's rows.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Service.Core;
using Line.Messaging;
using Line.Messaging.Webhooks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Controllers;

public class LineBotApp : WebhookApplication
{

    private readonly LineMessagingClient _messagingClient;

    private IDbContextFactory<BrabeTiaContext> _dbContextFactory;
    private SettingService _settingService;
    public LineBotApp(LineMessagingClient lineMessagingClient, IDbContextFactory<BrabeTiaContext> dbContextFactory, SettingService settingService)
    {
        _messagingClient = lineMessagingClient;
        _dbContextFactory = dbContextFactory;
        _settingService = settingService;
    }

    protected override async Task OnAccountLinkAsync(AccountLinkEvent ev)
    {
       
     // Link results other than Ok change nothing and send no reply.
     if (ev.Link.Result == LinkResult.Ok)
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                var nonce = ev.Link.Nonce;
                // The batch update runs as SQL immediately; if no row holds the nonce nothing
                // changes, yet the confirmation reply is still sent.
                context.UserLinkLine.Where(e => e.Nonce == nonce).Update(e => new UserLinkLine() { LineUserId = ev.Source.UserId });
                await context.SaveChangesAsync();
                await _messagingClient.ReplyMessageAsync(ev.ReplyToken, new List<string>() { "帳號綁定完成!!" });
            }
        }
    }

    protected override async Task OnPostbackAsync(PostbackEvent ev)
    {
        using (var context = _dbContextFactory.CreateDbContext())
        {
            var action = ev.Postback.Data;
            // Postback data is matched exactly against "Link" and "UnLink"; any other value is
            // ignored without a reply.
            switch (action)
            {
                case "Link":
                    {
                        var isLinked = context.UserLinkLine.Where(e => e.LineUserId == ev.Source.UserId).Any();
                        if (isLinked)
                        {
                            await _messagingClient.ReplyMessageAsync(ev.ReplyToken, new List<string>() { "已綁定" });
                        }
                        else
                        {
                            var setting = _settingService.GetSetting();
                            var linkToken = await _messagingClient.IssueLinkTokenAsync(ev.Source.UserId);
                            // setting.domain is prefixed directly to the path, so it must end with
                            // a slash for the address to be well formed.
                            await _messagingClient.ReplyMessageAsync(ev.ReplyToken, new List<string>() { setting.domain + "LineAL/Login?linkToken=" + linkToken });
                        }
                        break;
                    }
                case "UnLink":
                    {
                        var isLinked = context.UserLinkLine.Where(e => e.LineUserId == ev.Source.UserId).Any();
                        if (isLinked)
                        {
                            // Delete runs as SQL right away and removes every row linked to this
                            // LINE user.
                            context.UserLinkLine.Where(e => e.LineUserId == ev.Source.UserId).Delete();
                            await context.SaveChangesAsync();
                            await _messagingClient.ReplyMessageAsync(ev.ReplyToken, new List<string>() { "解除完成" });

                        }
                        else
                        {
                            await _messagingClient.ReplyMessageAsync(ev.ReplyToken, new List<string>() { "未綁定" });
                        }
                        break;
                    }
                default: break;
            }
        }
    }
}
