namespace BrabeTia.Common;

/// <summary>
/// Enumerations stored as numbers in the database.
/// </summary>
public static class SysEnum
{
    /// <summary>The page group a BannerItem belongs to.</summary>
    public enum PageGroupType
    {
        Product = 1,
    }
}
