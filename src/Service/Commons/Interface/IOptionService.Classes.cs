using BootstrapBlazor.Components;
using BrabeTia.Models.WebSites;

namespace BrabeTia.Service.Commons.Interface;

public partial interface IOptionService
{
    /// <summary>
    /// The category tree of one language for a cascader; Value is the ProductClassId text.
    /// onlyTop leaves out the sub-categories, withInactive keeps the inactive ones.
    /// </summary>
    List<CascaderItem> GetProductClassOptions(bool onlyTop, bool withInactive, int lcid);

    /// <summary>The sections a category can be shown in; "Banner" shows a banner.</summary>
    Dictionary<string, string> GetSectionTagsForProductClass();

    /// <summary>The banners a category of section "Banner" can show.</summary>
    List<Banner> GetBanners();
}
