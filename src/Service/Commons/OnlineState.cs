namespace BrabeTia.Service.Commons;

/// <summary>
/// Counts the open back-office connections.
/// </summary>
public class OnlineState
{
}
