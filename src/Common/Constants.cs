namespace BrabeTia.Common;

/// <summary>
/// Values shared by the whole back office.
/// </summary>
public static class Constants
{
    /// <summary>Set by AddAdminService; RouteInit adds the newsletter entries while it is true.</summary>
    public static bool EpaperEnable { get; set; }

    /// <summary>The largest upload read through OpenReadStream, in bytes.</summary>
    public const long MaxUploadSize = 10 * 1024 * 1024;

    /// <summary>The ProductClassId of the default product category, which cannot be deleted.</summary>
    public static readonly Guid 預設產品分類 = new("6b1f3c2e-9d4a-4e57-8a0c-2f5d7e1b9c31");

    /// <summary>The folder under wwwroot that uploads go to, e.g. OtherPath + "images/products/".</summary>
    public const string OtherPath = "uploads/";
}
