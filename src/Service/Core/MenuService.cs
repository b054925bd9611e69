using BrabeTia.Admin;
using BrabeTia.Models.Core;

namespace BrabeTia.Service.Core;

/// <summary>
/// The back-office menu of RouteInit.
/// </summary>
public class MenuService
{
    public IEnumerable<Program> GetPrograms() => RouteInit.GetPrograms();
}
