namespace BrabeTia.Service.Commons.Interface;

public partial interface IOptionService
{
    /// <summary>The tag names of the current language.</summary>
    IEnumerable<string> GetProductTag();

    /// <summary>The ship types a product can have.</summary>
    Dictionary<short, string> GetShipType();

    /// <summary>The kinds of product description.</summary>
    Dictionary<int, string> GetProductDescType();
}
