namespace BrabeTia.Service.Commons;

/// <summary>
/// Counts the open back-office connections.
/// </summary>
public class OnlineState
{
    int _count;

    /// <summary>The count as last read by GetCount.</summary>
    public int OnlineCount { get; private set; }

    /// <summary>Reads the current count into OnlineCount and returns it.</summary>
    public int GetCount() => OnlineCount = Volatile.Read(ref _count);

    /// <summary>A signed-in connection opened (+1) or closed (-1).</summary>
    public void Change(int delta) => OnlineCount = Interlocked.Add(ref _count, delta);
}
