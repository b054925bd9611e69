using BootstrapBlazor.Components;

namespace BrabeTia.Service.Commons.Interface;

// Temporary: members the products and categories areas write; removed once they are on main.
public partial interface IOptionService
{
    List<CascaderItem> GetProductClassOptions(bool onlyTop, bool withInactive, int lcid);
    IEnumerable<string> GetProductTag();
    Dictionary<short, string> GetShipType();
}
