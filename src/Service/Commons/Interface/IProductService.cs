namespace BrabeTia.Service.Commons.Interface;

/// <summary>
/// Product queries of the product pages.
/// </summary>
public interface IProductService
{
}
