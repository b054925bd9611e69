/*
 * Base class for the admin Blazor components. It gives every derived component the database,
 * identity, product, image, option, dialog, toast, navigation and JavaScript services through
 * properties that the framework fills by injection when it creates the component. It also gives
 * them a search bar model and a cascader item list to share.
 */
using Microsoft.AspNetCore.Components;
using BrabeTia.Context;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Microsoft.JSInterop;
using System.Net.Http;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Commons.Interface;
using BrabeTia.Service.Core;
using Microsoft.AspNetCore.Hosting;
using Blazored.Toast.Services;
using BrabeTia.Service.WebSites.InterFaces;
using BootstrapBlazor.Components;
using BrabeTia.Models.ViewModel;


namespace BrabeTia.Admin.Apps;

public class BaseComponent : ComponentBase
{
    [Inject]
    public CommonService _commonService { get; set; }

    [Inject]
    public BrabeTiaContext _context { get; set; }

    [Inject]
    public IDbContextFactory<BrabeTiaContext> _dbContextFactory { get; set; }

    [Inject]
    public DbContextOptions<BrabeTiaContext> _dbOptions { get; set; }

    [Inject]
    public IDialogService _dialogService { get; set; }

    [Inject]
    public IHttpClientFactory _httpClientFactory { get; set; }

    [Inject]
    public IJSRuntime _jSRuntime { get; set; }

    [Inject]
    public NavigationManager _navigation { get; set; }

    [Inject]
    public IOptionService _optionsService { get; set; }

    [Inject]
    public SettingService _settingService { get; set; }

    [Inject]
    public UserService _userService { get; set; }

    [Inject]
    public IWebHostEnvironment _webHostEnvironment { get; set; }

    [Inject]
    public IToastService _toastService { get; set; }

    [Inject]
    public IProductService _productService { get; set; }

    [Inject]
    public ImageService _imageService { get; set; }

    [Inject]
    public ISignUpService _signUpService { get; set; }

    [Inject]
    public CopyCultureService _copyCultureService { get; set; }

    /// <summary>
    /// Created here so a derived component can bind to it at once without checking for null.
    /// </summary>
    public ViewSearchBar searchBar { get; set; } = new();


    /// <summary>
    /// Starts as an empty list; derived components fill it with the cascader options they show.
    /// </summary>
    protected List<CascaderItem> Items { get; set; } = new();
}
