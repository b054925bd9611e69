using BrabeTia.Admin.Apps.Prodocts.Data;
using BrabeTia.Admin.Services;
using BrabeTia.Admin.Services.Providers;
using BrabeTia.Extensions;
using BrabeTia.File;
using BrabeTia.Models;
using BrabeTia.Models.Product;
using BrabeTia.Models.Products;
using BrabeTia.Pagging;
using BrabeTia.Services;
using BrabeTia.Services.Checker;
using BrabeTia.Services.Core.Provider;
using BrabeTia.Shares.Dialogs;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using MudBlazor.Utilities;
using Z.EntityFramework.Plus;

namespace BrabeTia.Admin.Apps.Prodocts
{
    [Microsoft.AspNetCore.Components.Layout(typeof(BrabeTia.Shares.Shared.MainLayout))]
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
