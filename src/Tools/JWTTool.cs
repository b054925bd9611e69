namespace BrabeTia.Tools;

/// <summary>
/// Issues the API's JSON web tokens.
/// </summary>
public class JWTTool
{
}
