/*
 * Holds the site's settings as one object: flat switches and texts, plus nested sections (mail,
 * header, Google, ECPay and others) kept in the same stored row.
 */
namespace BrabeTia.Models.Core;

/// <summary>
/// The site's settings that the setting pages edit; SettingService stores it as one row.
/// </summary>
public class AppSetting
{
    /// <summary>The site's address, ending in "/".</summary>
    public string domain { get; set; }
    public string systemname { get; set; }
    public string email { get; set; }
    public string email2 { get; set; }
    public string email3 { get; set; }
    public string BarcodeSplit { get; set; }
    public string FBShareSdk { get; set; }
    public string TinyMceCsses { get; set; }
    /// <summary>
    /// These switches default to false, so a new AppSetting has each of these features off.
    /// </summary>
    public bool IsShowTimes { get; set; }
    public bool CanUploadProductFile { get; set; }
    public bool IsSideTool { get; set; }
    public bool EnableFaceBookLogin { get; set; }
    public bool IsShowCulture { get; set; }
    public bool OpenShipService { get; set; }
    public bool OpenShipPriceRange { get; set; }
    public bool OpenForceRefresh { get; set; }
    public bool EnableBatch { get; set; }
    public bool EnableStockPaperControlStock { get; set; }
    public int BannerType { get; set; }
    /// <summary>Rows per page of the back office's lists.</summary>
    public int RowsPerPage { get; set; } = 10;
    public int TemplateLevel { get; set; }
    /// <summary>
    /// Each section starts as an empty object, so a new AppSetting has no null section for the
    /// pages to bind to.
    /// </summary>
    public MemberSetting MemberSetting { get; set; } = new();
    public HeaderSetting HeaderSetting { get; set; } = new();
    public MailSetting MailSetting { get; set; } = new();
    public SideToolSetting SideToolSetting { get; set; } = new();
    public GoogleSetting GoogleSetting { get; set; } = new();
    public TitleSetting TitleSetting { get; set; } = new();
    public ECPaySetting ECPaySetting { get; set; } = new();
}
