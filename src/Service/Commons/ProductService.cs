using BrabeTia.Service.Commons.Interface;

namespace BrabeTia.Service.Commons;

/// <summary>
/// Product queries of the product pages.
/// </summary>
public class ProductService : IProductService
{
}
