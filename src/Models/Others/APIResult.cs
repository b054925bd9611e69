using System.Text.Json.Serialization;

namespace BrabeTia.Models.Others;

/// <summary>
/// The envelope of every API answer: success flag, HTTP status, error code and the payload.
/// </summary>
public class APIResult
{
    public bool Status { get; set; }
    public int HTTPStatus { get; set; }
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ErrorMessageEnum ErrorCode { get; set; }
    public object Payload { get; set; }
}
