namespace BrabeTia.Models.Core;

/// <summary>
/// The LINE channel's access token and secret, from configuration section Line.
/// </summary>
public class LineSetting
{
    public string Token { get; set; }
    public string Secret { get; set; }
}
