/*
 * Creates APIResult envelopes in one call.
 */
namespace BrabeTia.Models.Others;

/// <summary>
/// Builds APIResult envelopes.
/// </summary>
public static class APIResultFactory
{
    /// <summary>
    /// The payload may be left out for answers that carry only a status and a code.
    /// </summary>
    public static APIResult Build(bool status, int httpStatus, ErrorMessageEnum errorCode, object payload = null)
    {
        return new APIResult { Status = status, HTTPStatus = httpStatus, ErrorCode = errorCode, Payload = payload };
    }
}
