/*
 * Declares the services that option pages share, injected by Blazor into each component derived
 * from this class: dialogs, hosting environment, a database context and its options, navigation,
 * and common and option services.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Microsoft.AspNetCore.Hosting;
using BrabeTia.Context;
using Microsoft.EntityFrameworkCore;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Commons.Interface;
using Microsoft.AspNetCore.Components.Web;

namespace BrabeTia.Admin.Apps.Options;

public class OptionsBase : ComponentBase
{
	#region Inject
	[Inject] public IDialogService _dialogService { get; set; }
	[Inject] public IWebHostEnvironment _webHostEnvironment { get; set; }
	[Inject] public BrabeTiaContext _context { get; set; }
	/// <summary>
	/// Options beside the shared context allow building separate BrabeTiaContext instances.
	/// </summary>
	[Inject] public DbContextOptions<BrabeTiaContext> _dbOptions { get; set; }
	[Inject] public NavigationManager _navigation { get; set; }
	[Inject] public CommonService _commonService { get; set; }
	[Inject] public IOptionService _optionsService { get; set; }


	#endregion

}
