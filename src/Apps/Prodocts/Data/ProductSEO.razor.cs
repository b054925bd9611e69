/*
 * Receives a product's SEO data and a back link from its parent and passes saving to the parent
 * through a callback.
 */
using BrabeTia.Models.Products;
using Microsoft.AspNetCore.Components;

using System.Threading.Tasks;
using MudBlazor;

namespace BrabeTia.Admin.Apps.Prodocts.Data;

public partial class ProductSEO : BaseComponent {

    [Parameter]
    public ProductSeo productSeo { get; set; }

    [Parameter]
    public EventCallback OnProductSeoSave { get; set; }

    /// <summary>
    /// The parent's OnProductSeoSave handler does the saving; with no handler bound, the call
    /// simply completes.
    /// </summary>
    protected async Task SaveSeo()
    {
        await OnProductSeoSave.InvokeAsync();
    }


    [Parameter]
    public string GoBackUrl { get; set; } = "/";
}
