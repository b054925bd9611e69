namespace BrabeTia.Service.Commons.Interface;

public partial interface IOptionService
{
    /// <summary>ECPay home-delivery pickup time slots (AppSetting.ECPaySetting.ScheduledPickupTime).</summary>
    Dictionary<int, string> GetSchPicUp();

    /// <summary>The banner types (AppSetting.BannerType).</summary>
    Dictionary<int, string> GetBannerSetting();

    /// <summary>The template import levels (AppSetting.TemplateLevel).</summary>
    Dictionary<int, string> GetTemplateLevel();
}
