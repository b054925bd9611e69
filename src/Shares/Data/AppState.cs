namespace BrabeTia.Shares.Data;

/// <summary>
/// State shared by the components of one circuit.
/// </summary>
public class AppState
{
}
