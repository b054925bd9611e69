using BrabeTia.Admin.Apps.Prodocts.Data;
using BrabeTia.Admin.Services;
using BrabeTia.Models;
using BrabeTia.Models.Products;
using BrabeTia.Shares.Shared;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using MudBlazor.Utilities;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Prodocts
{
    [Layout(typeof(MainLayout))]
    [Route("/products/data/{Id:guid}")]
    [Route("/products/data/{Id:guid}/{CurrentPage:int}")]

    [Route("/products/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
    [Route("/products/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    [Route("/products/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}/{searchString}")]
    [Route("/products/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}/{searchString}/{ClassId}")]

    public partial class ProductData : ProductDataBase
    {
    }
}
