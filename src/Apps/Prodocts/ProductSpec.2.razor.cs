namespace BrabeTia.Admin.Apps.Prodocts
{
    using BrabeTia.DataAccess;
    using BrabeTia.DataAccess.Products;
    using BrabeTia.Models.Products;
    using BrabeTia.Models.Shares;
    using BrabeTia.Shares;
    using Microsoft.Extensions.Http;
    using MudBlazor;
    using static BrabeTia.Enums.Enums;

    public partial class ProductSpec : ProductSpecBase
    {
 
    }
}
