using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace BrabeTia.Shares.Shared;

/// <summary>
/// The MudTable of a list page whose route gives the page to open on. MudBlazor 7 puts a table
/// back on page 0 when its rows per page are first set (by a RowsPerPage given after CurrentPage,
/// or by the inner MudTablePager as it starts), so the CurrentPage first given is applied again
/// just before the first load.
/// </summary>
public class RouteTable<T> : MudTable<T>
{
    private int? firstPage;

    public override Task SetParametersAsync(ParameterView parameters)
    {
        if (firstPage == null && parameters.TryGetValue<int>(nameof(CurrentPage), out var page))
        {
            firstPage = page;
        }
        return base.SetParametersAsync(parameters);
    }

    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && firstPage != null)
        {
            CurrentPage = firstPage.Value;
        }
        return base.OnAfterRenderAsync(firstRender);
    }
}
