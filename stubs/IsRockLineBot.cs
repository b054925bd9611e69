// Stand-in for the isRock.LineBot pieces used by LineApiController / LineWebHookControllerBaseExt:
// a webhook controller base (ReceivedMessage, ReplyMessage) and Utility.PushMessage.
// Sends go to the in-memory Line.Messaging.LineOutbox instead of LINE.
using System.Text;
using System.Text.Json;
using Line.Messaging;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace isRock.LineBot;

/// <summary>Parsed LINE webhook body, with LINE's own lower-case member names.</summary>
public class ReceivedMessage
{
    public string destination { get; set; }
    public List<Event> events { get; set; } = new();
}

public class Event
{
    public string type { get; set; }
    public string replyToken { get; set; }
    public long timestamp { get; set; }
    public Source source { get; set; }
    public Message message { get; set; }
    public Postback postback { get; set; }
}

public class Source
{
    public string type { get; set; }
    public string userId { get; set; }
    public string groupId { get; set; }
    public string roomId { get; set; }
}

public class Message
{
    public string id { get; set; }
    public string type { get; set; }
    public string text { get; set; }
}

public class Postback
{
    public string data { get; set; }
}

/// <summary>Base for LINE webhook controllers.</summary>
public class LineWebHookControllerBase : ControllerBase
{
    private ReceivedMessage _receivedMessage;

    public LineWebHookControllerBase()
    {
    }

    public string ChannelAccessToken { get; set; }

    /// <summary>The current request's body parsed as a LINE webhook (empty events when there is no body).</summary>
    public ReceivedMessage ReceivedMessage => _receivedMessage ??= Utility.Parsing(ReadBody(Request));

    /// <summary>Replies to a reply token with one text message.</summary>
    [NonAction]
    public string ReplyMessage(string replyToken, string text)
    {
        ArgumentNullException.ThrowIfNull(replyToken);
        LineOutbox.Add(LineOutbox.Reply, replyToken, text, ChannelAccessToken);
        return "{}";
    }

    // Kestrel and TestServer forbid synchronous reads, so block on the async read instead.
    // The body is buffered and rewound so other readers still see it.
    private static string ReadBody(HttpRequest request)
    {
        request.EnableBuffering();
        request.Body.Position = 0;
        using var reader = new StreamReader(request.Body, Encoding.UTF8, detectEncodingFromByteOrderMarks: false, leaveOpen: true);
        var body = reader.ReadToEndAsync().GetAwaiter().GetResult();
        request.Body.Position = 0;
        return body;
    }
}

public static class Utility
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>Parses a LINE webhook JSON body (empty events for an empty body).</summary>
    internal static ReceivedMessage Parsing(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new ReceivedMessage();
        var message = JsonSerializer.Deserialize<ReceivedMessage>(json, JsonOptions) ?? new ReceivedMessage();
        message.events ??= new List<Event>();
        return message;
    }

    /// <summary>Pushes a text message to a user.</summary>
    public static string PushMessage(string to, string text, string channelAccessToken)
    {
        ArgumentNullException.ThrowIfNull(to);
        LineOutbox.Add(LineOutbox.Push, to, text, channelAccessToken);
        return "{}";
    }
}
