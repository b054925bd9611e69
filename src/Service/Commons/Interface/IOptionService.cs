namespace BrabeTia.Service.Commons.Interface;

/// <summary>
/// The option lists the pages offer in selects and pagers.
/// </summary>
public partial interface IOptionService
{
    int[] GetPageCount();
}
