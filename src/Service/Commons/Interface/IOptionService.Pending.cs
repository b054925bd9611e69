namespace BrabeTia.Service.Commons.Interface;

// Temporary: members the products area writes; removed once they are on main.
public partial interface IOptionService
{
    IEnumerable<string> GetProductTag();
    Dictionary<short, string> GetShipType();
}
