/*
 * Holds the form reference, validity flag and error list for a MudBlazor form that edits an
 * Activity supplied by the parent.
 */
using BrabeTia.Models.SignUp;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace BrabeTia.Admin.Apps.Activity.Data;

public partial class ActivityBasic
{
    protected MudForm form = default!;
    protected bool success;

    [Parameter]
    public Models.SignUp.Activity Data { get; set; } = new Models.SignUp.Activity();

    protected string[] errors = Array.Empty<string>();
}
