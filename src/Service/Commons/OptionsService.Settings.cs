/*
 * Fixed code-to-label lists for pickup time slots, banner types and template import levels; the
 * integer keys are the codes, and the text only labels them.
 */
namespace BrabeTia.Service.Commons;

public partial class OptionsService
{
    // ECPay's ScheduledPickupTime codes.
    public Dictionary<int, string> GetSchPicUp() => new()
    {
        { 1, "9~12時" },
        { 2, "12~17時" },
        { 3, "17~20時" },
        { 4, "不限時" },
    };

    public Dictionary<int, string> GetBannerSetting() => new()
    {
        { 0, "輪播" },
        { 1, "單張" },
    };

    public Dictionary<int, string> GetTemplateLevel() => new()
    {
        { 0, "不開放匯入" },
        { 1, "僅匯入樣板" },
        { 2, "樣板與內容" },
    };
}
