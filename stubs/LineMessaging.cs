// Stand-in for the Line.Messaging client used by the back office (LineController, LineBotApp,
// UserData). Nothing goes over the network: every push, reply and link-token request is
// appended to the in-memory LineOutbox and written to the console.
using System.Security.Cryptography;

namespace Line.Messaging;

/// <summary>One thing that would have been sent to LINE.</summary>
/// <param name="Kind">"push", "reply" or "linkToken".</param>
/// <param name="To">User id (push, linkToken) or reply token (reply).</param>
/// <param name="Text">Message text (push, reply) or the issued link token (linkToken).</param>
/// <param name="ChannelAccessToken">Channel access token the sender was given.</param>
public sealed record LineOutboxEntry(string Kind, string To, string Text, string ChannelAccessToken, DateTimeOffset Time);

/// <summary>Thread-safe record of everything the LINE stand-ins would have sent.</summary>
public static class LineOutbox
{
    public const string Push = "push";
    public const string Reply = "reply";
    public const string LinkToken = "linkToken";

    private static readonly List<LineOutboxEntry> Items = new();

    /// <summary>Snapshot of all entries, oldest first.</summary>
    public static IReadOnlyList<LineOutboxEntry> Entries
    {
        get { lock (Items) return Items.ToArray(); }
    }

    /// <summary>Removes all entries.</summary>
    public static void Clear()
    {
        lock (Items) Items.Clear();
    }

    /// <summary>Appends an entry and logs it to the console.</summary>
    public static LineOutboxEntry Add(string kind, string to, string text, string channelAccessToken)
    {
        var entry = new LineOutboxEntry(kind, to, text, channelAccessToken, DateTimeOffset.UtcNow);
        lock (Items) Items.Add(entry);
        Console.WriteLine($"[LINE stand-in] {kind} to {to}: {text}");
        return entry;
    }
}

/// <summary>LINE Messaging API client stand-in.</summary>
public class LineMessagingClient
{
    private readonly string _channelAccessToken;

    public LineMessagingClient(string channelAccessToken)
    {
        _channelAccessToken = channelAccessToken;
    }

    /// <summary>Pushes a text message to a user.</summary>
    public Task PushMessageAsync(string to, string text)
    {
        ArgumentNullException.ThrowIfNull(to);
        LineOutbox.Add(LineOutbox.Push, to, text, _channelAccessToken);
        return Task.CompletedTask;
    }

    /// <summary>Replies with text messages (one outbox entry per message).</summary>
    public Task ReplyMessageAsync(string replyToken, List<string> messages)
    {
        ArgumentNullException.ThrowIfNull(replyToken);
        ArgumentNullException.ThrowIfNull(messages);
        foreach (var text in messages)
            LineOutbox.Add(LineOutbox.Reply, replyToken, text, _channelAccessToken);
        return Task.CompletedTask;
    }

    /// <summary>Issues a fresh random account-link token for the user.</summary>
    public Task<string> IssueLinkTokenAsync(string userId)
    {
        ArgumentNullException.ThrowIfNull(userId);
        var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24))
            .Replace('+', '-').Replace('/', '_').TrimEnd('=');
        LineOutbox.Add(LineOutbox.LinkToken, userId, token, _channelAccessToken);
        return Task.FromResult(token);
    }
}
