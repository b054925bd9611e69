namespace BrabeTia.Service.Commons.Interface;

public partial interface IOptionService
{
    /// <summary>The tag names of the current language.</summary>
    IEnumerable<string> GetProductTag();

    /// <summary>The ship types a product can have.</summary>
    Dictionary<short, string> GetShipType();

    /// <summary>The kinds of product description.</summary>
    Dictionary<int, string> GetProductDescType();

    /// <summary>
    /// The category tree of a language for a cascader (Value = ProductClassId as text); with
    /// onlyActive only active categories. The second flag gives the same tree.
    /// </summary>
    List<BootstrapBlazor.Components.CascaderItem> GetProductClassOptions(bool onlyActive, bool isAll, int lcid);
}
