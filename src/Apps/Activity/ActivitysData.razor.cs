using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;


namespace BrabeTia.Admin.Apps.Activity
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/activitysetting/data/{Id:guid}")]
    [Route("/activitysetting/data/{Id:guid}/{CurrentPage:int}")]
    [Route("/activitysetting/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
    [Route("/activitysetting/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public partial class ActivitysData
    {
    }
}
