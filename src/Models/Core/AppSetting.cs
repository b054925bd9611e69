namespace BrabeTia.Models.Core;

/// <summary>
/// The site's settings that the setting pages edit; SettingService stores it as one row.
/// </summary>
public class AppSetting
{
    /// <summary>The site's address, ending in "/".</summary>
    public string domain { get; set; }

    /// <summary>Rows per page of the back-office tables.</summary>
    public int RowsPerPage { get; set; } = 10;

    /// <summary>Whether the product editor offers its file tab.</summary>
    public bool CanUploadProductFile { get; set; }
}
