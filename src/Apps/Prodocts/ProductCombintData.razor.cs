using BrabeTia.Models.Products;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace BrabeTia.Admin.Apps.Prodocts;
/// <summary>
/// The routes carry the list page's paging, sort, search and class filter only so the 返回
/// buttons can rebuild the list URL; each shorter route lets the page open without the later
/// segments. Page state and handlers come from ProductCombintDataBase.
/// </summary>
[Authorize(Roles = "Admin")]
[Layout(typeof(Shares.Shared.MainLayout))]
[Route("/productcombint/data/{Id:guid}")]
[Route("/productcombint/data/{Id:guid}/{CurrentPage:int}")]
[Route("/productcombint/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
[Route("/productcombint/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
[Route("/productcombint/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}/{searchString}")]
[Route("/productcombint/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}/{searchString}/{ClassId}")]
public partial class ProductCombintData : ProductCombintDataBase {
}
