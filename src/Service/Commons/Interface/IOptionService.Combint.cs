using BrabeTia.Models.Products;

namespace BrabeTia.Service.Commons.Interface;

public partial interface IOptionService
{
    /// <summary>The categories of one language under parentId, or all of them when it is null.</summary>
    IEnumerable<ProductClass> GetProductClasses(Guid? parentId, int lcid);

    /// <summary>The products linked to the category with this key.</summary>
    List<Product> GetProducts(int productClassKey);

    /// <summary>The variants of the product with this key.</summary>
    List<ProductDetail> GetProductDetails(int productKey);
}
