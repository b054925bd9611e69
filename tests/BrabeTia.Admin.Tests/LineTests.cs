/*
 * Tests LINE account linking end to end, along with the JSON token API. Webhook bodies are posted
 * with an HMAC-SHA256 signature computed the way LINE signs them, and the replies and pushes the
 * site sends are read back from the static LineOutbox entries. The linking flow runs as a user
 * would take it: a Link postback yields a login address with a linkToken, and the LineAL pages
 * sign the user in. They then render an account-link address whose nonce is stored on a
 * UserLinkLine row, and an accountLink event carrying that nonce fills in the LINE user id. Users
 * are created through UserManager so their passwords are hashed as the site expects. The last
 * tests cover login, token refresh and a bearer-protected sample endpoint that needs the admin
 * account.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BrabeTia.Models.Core;
using Line.Messaging;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace BrabeTia.Admin.Tests;

/// <summary>LINE account linking, the LINE webhooks and the token API.</summary>
[Collection("db")]
public class LineTests
{
    /// <summary>
    /// Password for every user AddUser creates; it must meet the site's Identity password rules,
    /// because AddUser asserts that CreateAsync succeeds.
    /// </summary>
    const string Password = "Line#2026a";
    readonly AdminFixture _fixture;

    public LineTests(AdminFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>
    /// Each call makes a new client, so a test keeps one client for a whole flow to reuse the
    /// sign-in cookie that client stores.
    /// </summary>
    HttpClient Client() => _fixture.Web.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>
    /// Creates the user in its own service scope through UserManager, so the password is hashed as
    /// sign-in expects. The email is built from the random user name, so both are unique.
    /// </summary>
    async Task<UserInfo> AddUser()
    {
        using var scope = _fixture.Web.Services.CreateScope();
        var name = "l" + Guid.NewGuid().ToString("N")[..10];
        var user = new UserInfo { UserName = name, Email = name + "@line.test", UserInfoId = Guid.NewGuid(), CanLogin = true, CreatedTime = DateTime.Now };
        Assert.True((await scope.ServiceProvider.GetRequiredService<UserManager<UserInfo>>().CreateAsync(user, Password)).Succeeded);
        return user;
    }

    /// <summary>
    /// A row with a nonce and a null lineUserId is a link started on the site but not yet confirmed
    /// by LINE.
    /// </summary>
    UserLinkLine AddLink(Guid userId, string lineUserId, string nonce = null)
    {
        using var db = _fixture.NewDb();
        var link = new UserLinkLine { UserId = userId, LineUserId = lineUserId, Nonce = nonce };
        db.UserLinkLine.Add(link);
        db.SaveChanges();
        return link;
    }

    List<UserLinkLine> Links(Guid userId)
    {
        using var db = _fixture.NewDb();
        return db.UserLinkLine.AsNoTracking().Where(e => e.UserId == userId).ToList();
    }

    /// <summary>
    /// Wraps one event in the events array of a webhook body.
    /// </summary>
    static string Events(object ev) => JsonSerializer.Serialize(new { events = new[] { ev } });

    static string Postback(string lineUserId, string replyToken, string data) =>
        Events(new { type = "postback", replyToken, source = new { type = "user", userId = lineUserId }, postback = new { data } });

    static string AccountLinked(string lineUserId, string replyToken, string nonce) =>
        Events(new { type = "accountLink", replyToken, source = new { type = "user", userId = lineUserId }, link = new { result = "ok", nonce } });

    /// <summary>Posts a webhook body signed with the given secret; returns the replies to replyToken.</summary>
    async Task<List<string>> Webhook(string path, string json, string replyToken, string secret = null)
    {
        var body = Encoding.UTF8.GetBytes(json);
        var content = new ByteArrayContent(body);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        // The signature is the Base64 HMAC-SHA256 of the exact body bytes, keyed by the channel
        // secret; passing any other secret yields a body the site must ignore.
        var signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret ?? _fixture.Configuration["Line:ChannelSecret"]), body);
        content.Headers.Add("X-Line-Signature", Convert.ToBase64String(signature));
        var response = await Client().PostAsync(path, content);
        // The endpoint answers 200 even when the signature is wrong, so the outcome is judged only
        // by the replies recorded for replyToken.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Matching on kind and reply token keeps other entries in the shared outbox out of the
        // result.
        return LineOutbox.Entries.Where(e => e.Kind == LineOutbox.Reply && e.To == replyToken).Select(e => e.Text).ToList();
    }

    static Task<HttpResponseMessage> Form(HttpClient client, string path, Dictionary<string, string> fields) =>
        client.PostAsync(path, new FormUrlEncodedContent(fields));

    /// <summary>The nonce of the LINE account-link address in a LineAL view, decoded as LINE reads it.</summary>
    static async Task<(string LinkToken, string Nonce)> AccountLink(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var html = await response.Content.ReadAsStringAsync();
        // Takes the first href on the page and undoes HTML encoding, for example &amp; back to &,
        // so the query parses the way a browser, and so LINE, would read it.
        var href = WebUtility.HtmlDecode(html.Split("href=\"")[1].Split('"')[0]);
        Assert.StartsWith("https://access.line.me/dialog/bot/accountLink?", href);
        // ParseQuery also percent-decodes the values, giving the nonce exactly as LINE will send
        // it back.
        var query = QueryHelpers.ParseQuery(new Uri(href).Query);
        return (query["linkToken"], query["nonce"]);
    }

    [Fact]
    public async Task Link_postback_answers_the_login_address_or_already_linked()
    {
        // The outbox is static and shared by all tests, so it is emptied first.
        LineOutbox.Clear();
        var lineUserId = "U" + Guid.NewGuid().ToString("N");
        var replies = await Webhook("/api/LineBotWebHook", Postback(lineUserId, "r1", "Link"), "r1");
        // The site asked LINE for a link token for this user, and the reply must be the LineAL
        // login address on the configured domain carrying that same token.
        var linkToken = LineOutbox.Entries.Single(e => e.Kind == LineOutbox.LinkToken && e.To == lineUserId).Text;
        Assert.Equal(new[] { _fixture.Configuration["Site:Domain"] + "LineAL/Login?linkToken=" + linkToken }, replies);

        // Once any row links this LINE user, the same postback gets the already-linked text
        // instead of a new token.
        AddLink(Guid.NewGuid(), lineUserId);
        Assert.Equal(new[] { "已綁定" }, await Webhook("/api/LineBotWebHook", Postback(lineUserId, "r2", "Link"), "r2"));
    }

    [Fact]
    public async Task UnLink_postback_removes_the_link_or_answers_not_linked()
    {
        LineOutbox.Clear();
        var lineUserId = "U" + Guid.NewGuid().ToString("N");
        var userId = Guid.NewGuid();
        AddLink(userId, lineUserId);

        // The first UnLink deletes the row; a second one finds nothing and answers with the
        // not-linked text.
        Assert.Equal(new[] { "解除完成" }, await Webhook("/api/LineBotWebHook", Postback(lineUserId, "r1", "UnLink"), "r1"));
        Assert.Empty(Links(userId));
        Assert.Equal(new[] { "未綁定" }, await Webhook("/api/LineBotWebHook", Postback(lineUserId, "r2", "UnLink"), "r2"));
    }

    [Fact]
    public async Task AccountLink_event_stores_the_line_user_on_the_nonce_row()
    {
        LineOutbox.Clear();
        var lineUserId = "U" + Guid.NewGuid().ToString("N");
        var userId = Guid.NewGuid();
        var nonce = Guid.NewGuid().ToString("N");
        // The pending row has a nonce and no LINE user, as a LineAL page leaves it before LINE
        // confirms the link.
        AddLink(userId, null, nonce);

        Assert.Equal(new[] { "帳號綁定完成!!" }, await Webhook("/api/LineBotWebHook", AccountLinked(lineUserId, "r1", nonce), "r1"));
        // The event's nonce selects the row, and the event's source userId is written into it.
        Assert.Equal(lineUserId, Links(userId).Single().LineUserId);
    }

    [Fact]
    public async Task Webhook_with_a_wrong_signature_is_not_processed()
    {
        LineOutbox.Clear();
        var lineUserId = "U" + Guid.NewGuid().ToString("N");
        var userId = Guid.NewGuid();
        AddLink(userId, lineUserId);

        // Signed with the wrong secret, the UnLink must be ignored: no reply is sent and the link
        // row is still there.
        Assert.Empty(await Webhook("/api/LineBotWebHook", Postback(lineUserId, "r1", "UnLink"), "r1", "wrong-secret"));
        Assert.Single(Links(userId));
    }

    [Fact]
    public async Task LineAL_Login_sends_strangers_to_sign_in_and_records_a_nonce_for_a_signed_in_user()
    {
        var client = Client();
        // Without a sign-in cookie, LineAL/Login redirects to the login page; the returnUrl keeps
        // the path and query unencoded.
        var denied = await client.GetAsync("/LineAL/Login?linkToken=tok1");
        Assert.Equal(HttpStatusCode.Redirect, denied.StatusCode);
        Assert.Equal("/public/login?returnUrl=/LineAL/Login?linkToken=tok1", denied.Headers.Location.OriginalString);

        var user = await AddUser();
        // Signing in on this client stores its cookie, and the redirect leads back to the link
        // page.
        var signIn = await Form(client, "/public/login", new() { ["account"] = user.UserName, ["password"] = Password, ["returnUrl"] = "/LineAL/Login?linkToken=tok1" });
        Assert.Equal("/LineAL/Login?linkToken=tok1", signIn.Headers.Location.OriginalString);

        // Following that address now renders the account-link page and records the nonce on a new
        // row that has no LINE user yet.
        var (linkToken, nonce) = await AccountLink(await client.GetAsync(signIn.Headers.Location.OriginalString));
        Assert.Equal("tok1", linkToken);
        var link = Links(user.UserInfoId).Single();
        Assert.Equal(nonce, link.Nonce);
        Assert.Null(link.LineUserId);
    }

    [Fact]
    public async Task LineAL_LoginCheck_refuses_unknown_accounts_and_wrong_passwords_and_signs_in_a_right_pair()
    {
        var user = await AddUser();
        var client = Client();
        // LoginCheck answers in plain text for an unknown account and for a wrong password, and
        // writes no link row in either case.
        var unknown = await Form(client, "/LineAL/LoginCheck", new() { ["account"] = "nobody" + Guid.NewGuid().ToString("N"), ["pwd"] = Password, ["linkToken"] = "tok2" });
        Assert.Equal("查無資料", await unknown.Content.ReadAsStringAsync());
        var wrong = await Form(client, "/LineAL/LoginCheck", new() { ["account"] = user.Email, ["pwd"] = "wrong", ["linkToken"] = "tok2" });
        Assert.Equal("登入失敗，請重新連結", await wrong.Content.ReadAsStringAsync());
        Assert.Empty(Links(user.UserInfoId));

        // Here the account is the email; other tests sign in with the user name.
        var right = await Form(client, "/LineAL/LoginCheck", new() { ["account"] = user.Email, ["pwd"] = Password, ["linkToken"] = "tok2" });
        // A right pair both sets the Identity application cookie and returns the account-link
        // page, whose nonce must match the stored row.
        Assert.Contains(right.Headers.GetValues("Set-Cookie"), e => e.StartsWith(".AspNetCore.Identity.Application="));
        var (linkToken, nonce) = await AccountLink(right);
        Assert.Equal("tok2", linkToken);
        Assert.Equal(nonce, Links(user.UserInfoId).Single().Nonce);
    }

    [Fact]
    public async Task A_second_link_attempt_gives_LINE_a_nonce_that_completes_the_link()
    {
        // The first attempt is abandoned; the second one's nonce, read from the address as LINE
        // reads it, must find the user's row.
        LineOutbox.Clear();
        var user = await AddUser();
        var client = Client();
        await Form(client, "/public/login", new() { ["account"] = user.UserName, ["password"] = Password, ["returnUrl"] = "/" });
        // This first attempt, through LineAL/Login, is never answered by an accountLink event.
        await AccountLink(await client.GetAsync("/LineAL/Login?linkToken=tok3"));
        // Each pass issues a new nonce for the same user. The link must complete with that nonce,
        // and Single requires that the user still has exactly one row afterwards.
        for (var i = 0; i < 4; i++)
        {
            var (_, nonce) = await AccountLink(await Form(client, "/LineAL/LoginCheck", new() { ["account"] = user.UserName, ["pwd"] = Password, ["linkToken"] = "tok3" }));
            var lineUserId = "U" + Guid.NewGuid().ToString("N");
            await Webhook("/api/LineBotWebHook", AccountLinked(lineUserId, "r" + i, nonce), "r" + i);
            Assert.Equal(lineUserId, Links(user.UserInfoId).Single().LineUserId);
        }
    }

    [Fact]
    public async Task IsRock_webhook_answers_the_first_event_and_TestSend_pushes()
    {
        LineOutbox.Clear();
        var replyToken = Guid.NewGuid().ToString("N");
        // A text message event on the second webhook must get exactly one reply.
        var json = Events(new { type = "message", replyToken, source = new { type = "user", userId = "U1" }, message = new { id = "1", type = "text", text = "hi" } });
        Assert.Single(await Webhook("/api/LineBotWebHook2", json, replyToken));

        // TestSend is a plain GET that pushes the text "test".
        var response = await Client().GetAsync("/api/TestSend");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(LineOutbox.Entries, e => e.Kind == LineOutbox.Push && e.Text == "test");
    }

    /// <summary>
    /// Checks the status before parsing, so a failure reports the status instead of a JSON error.
    /// </summary>
    async Task<JsonElement> ApiLogin(HttpClient client, string account, string password, HttpStatusCode expected)
    {
        var response = await client.PostAsJsonAsync("/api/login/userlogin", new { Account = account, Password = password });
        Assert.Equal(expected, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// Builds a GET that carries the token as a Bearer credential instead of a cookie.
    /// </summary>
    static HttpRequestMessage Bearer(string path, string token)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return request;
    }

    [Fact]
    public async Task Api_login_gives_tokens_for_a_right_pair_and_400_for_a_wrong_one()
    {
        var user = await AddUser();
        var client = Client();
        var result = await ApiLogin(client, user.Email, Password, HttpStatusCode.OK);
        Assert.True(result.GetProperty("status").GetBoolean());
        var payload = result.GetProperty("payload");
        // The payload carries the user's numeric Id and fixed lifetimes: 30 minutes for the access
        // token and 7 days for the refresh token.
        Assert.Equal(user.Id, payload.GetProperty("id").GetInt32());
        Assert.Equal(30, payload.GetProperty("tokenExpireMinutes").GetInt32());
        Assert.Equal(7, payload.GetProperty("refreshTokenExpireDays").GetInt32());
        Assert.NotEmpty(payload.GetProperty("token").GetString());
        Assert.NotEmpty(payload.GetProperty("refreshToken").GetString());

        // Signing in by user name with a wrong password gives 400, with status false and the error
        // code UserOrPasswordFailed.
        var wrong = await ApiLogin(client, user.UserName, "wrong", HttpStatusCode.BadRequest);
        Assert.False(wrong.GetProperty("status").GetBoolean());
        Assert.Equal("UserOrPasswordFailed", wrong.GetProperty("errorCode").GetString());
    }

    [Fact]
    public async Task Refresh_renews_the_tokens_of_the_bearer_account_and_sample_needs_an_admin_bearer()
    {
        var client = Client();
        var admin = (await ApiLogin(client, "admin", _fixture.Configuration["Admin:Password"], HttpStatusCode.OK)).GetProperty("payload");

        // Refresh is authorized by the access token itself and returns a new payload naming the
        // same account.
        var refresh = await client.SendAsync(Bearer("/api/login/refreshtoken", admin.GetProperty("token").GetString()));
        Assert.Equal(HttpStatusCode.OK, refresh.StatusCode);
        var renewed = (await refresh.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("payload");
        Assert.Equal("admin", renewed.GetProperty("account").GetString());

        var sample = await client.SendAsync(Bearer("/api/sample/test", renewed.GetProperty("token").GetString()));
        Assert.Equal("123", await sample.Content.ReadAsStringAsync());
        // Without a bearer token, both the sample and the refresh endpoints answer 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/sample/test")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/login/refreshtoken")).StatusCode);

        var user = await AddUser();
        var token = (await ApiLogin(client, user.UserName, Password, HttpStatusCode.OK)).GetProperty("payload").GetProperty("token").GetString();
        // An ordinary user's valid token gets 403 from sample, so that endpoint needs the admin
        // account and not just a token.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.SendAsync(Bearer("/api/sample/test", token))).StatusCode);
    }
}
