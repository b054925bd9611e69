/*
 * Builds and starts the back-office web host. Main hooks Serilog, registers services through
 * ConfigureServices, builds the app, sets up the pipeline through Configure, seeds the database
 * with SeedAsync and only then runs. ConfigureServices and Configure are public and static, so
 * tests can build the same container and pipeline. Both set zh-TW: once as the threads' default
 * culture and once as the request default. Each seed step checks whether its row exists before
 * adding it, so seeding can run on every start.
 */
using System.Globalization;
using System.Text;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Commons.Interface;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.IdentityModel.Tokens;
using MudBlazor.Services;
using Serilog;

namespace BrabeTia.Admin;

/// <summary>
/// Starts the back office. Not named Program, so that the menu entity
/// BrabeTia.Models.Core.Program keeps its name inside BrabeTia.Admin.
/// </summary>
public class AdminHost
{
    public static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Assigned before UseSerilog so the host's logging goes through this logger; the console
        // sink is always added.
        Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(builder.Configuration).WriteTo.Console().CreateLogger();
        builder.Host.UseSerilog();
        // Serves the packages' _content files when run from the build output in any environment.
        builder.WebHost.UseStaticWebAssets();
        ConfigureServices(builder.Services, builder.Configuration);

        var app = builder.Build();
        Configure(app);
        // Seeding runs before RunAsync, so the first request finds the schema, the Admin role and
        // the menu rows; an exception here stops the host from starting.
        await SeedAsync(app.Services, app.Configuration);
        await app.RunAsync();
    }

    /// <summary>The services of the back office; the tests build theirs through this too.</summary>
    public static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // The pages write local DateTime.Now values into timestamp columns.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("zh-TW");

        services.AddDbContextFactory<BrabeTiaContext>(o => o.UseNpgsql(configuration.GetConnectionString("BrabeTia")));
        services.AddIdentity<UserInfo, IdentityRole<int>>()
            .AddEntityFrameworkStores<BrabeTiaContext>()
            .AddDefaultTokenProviders();
        // Visitors who are not signed in go to PublicController's public/login, and the return
        // address arrives in the parameter its Login actions call returnUrl.
        services.ConfigureApplicationCookie(o =>
        {
            o.LoginPath = "/public/login";
            o.ReturnUrlParameter = "returnUrl";
        });
        var tokens = configuration.GetSection("Tokens");
        // A second scheme, named Bearer, beside Identity's cookie: tokens must come from
        // Tokens:Issuer and be signed with the UTF-8 bytes of Tokens:Key; the audience is not
        // checked.
        services.AddAuthentication().AddJwtBearer("Bearer", o =>
        {
            o.TokenValidationParameters = new TokenValidationParameters
            {
                ValidIssuer = tokens["Issuer"],
                ValidateAudience = false,
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(tokens["Key"] ?? "")),
            };
        });
        services.AddCascadingAuthenticationState();
        services.AddRazorComponents().AddInteractiveServerComponents();
        services.AddControllersWithViews();
        services.AddHttpClient();
        services.AddMudServices();
        services.AddBootstrapBlazor();
        // Runs before the TryAdd lines, so an IProductService or CopyCultureService it registers
        // is kept and the two defaults below are skipped.
        services.AddAdminService();
        services.TryAddTransient<IProductService, ProductService>();
        services.TryAddTransient<CopyCultureService>();
        services.AddScoped<CircuitHandler, OnlineCircuitHandler>();
    }

    public static void Configure(WebApplication app)
    {
        Directory.CreateDirectory(Path.Combine(app.Environment.WebRootPath, Common.Constants.OtherPath));
        app.UseRequestLocalization(new RequestLocalizationOptions().SetDefaultCulture("zh-TW"));
        app.UseStaticFiles();
        // Routing comes first, so authentication, authorization and antiforgery can see the chosen
        // endpoint, and antiforgery follows authentication.
        app.UseRouting();
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseAntiforgery();
        app.MapControllers();
        app.MapControllerRoute("default", "{controller}/{action}/{id?}");
        app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
    }

    /// <summary>
    /// Creates the schema, the role Admin, the account admin (password from Admin:Password), the
    /// default product category and the Program rows of the menu.
    /// </summary>
    public static async Task SeedAsync(IServiceProvider provider, IConfiguration configuration)
    {
        using var scope = provider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<BrabeTiaContext>();
        // When the database already has tables, EnsureCreated changes nothing, so entities added
        // later get no table from here.
        context.Database.EnsureCreated();
        // The staff photos of UserData and Personal are written here.
        Directory.CreateDirectory(Path.Combine(scope.ServiceProvider.GetRequiredService<IWebHostEnvironment>().WebRootPath, "uploads", "users"));
        var roles = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole<int>>>();
        if (!await roles.RoleExistsAsync("Admin"))
        {
            await roles.CreateAsync(new IdentityRole<int>("Admin"));
        }
        var users = scope.ServiceProvider.GetRequiredService<UserManager<UserInfo>>();
        // Only the account named admin is checked, so deleting or renaming it makes the next start
        // create it again.
        if (await users.FindByNameAsync("admin") == null)
        {
            var admin = new UserInfo
            {
                UserName = "admin",
                Email = "admin@localhost",
                EmpName = "系統管理員",
                UserInfoId = Guid.NewGuid(),
                CanLogin = true,
                CreatedTime = DateTime.Now,
                LastUpdateTime = DateTime.Now,
            };
            // The password must pass Identity's rules; on failure the error descriptions are
            // joined into one message and startup stops.
            var result = await users.CreateAsync(admin, configuration["Admin:Password"]);
            if (!result.Succeeded)
            {
                throw new InvalidOperationException(string.Join(" ", result.Errors.Select(e => e.Description)));
            }
            await users.AddToRoleAsync(admin, "Admin");
        }
        // The default product category, which the category list never lets go.
        if (!context.ProductClass.Any(e => e.ProductClassId == Common.Constants.預設產品分類))
        {
            // Added without saving; the single SaveChangesAsync at the end stores it with the new
            // menu rows.
            context.ProductClass.Add(new Models.Products.ProductClass
            {
                ProductClassId = Common.Constants.預設產品分類,
                ProductClassName = "預設分類",
                ParaentId = Guid.Empty,
                IsActive = true,
                LCID = CultureInfo.CurrentCulture.LCID,
                CreatedTime = DateTime.Now,
                LastUpdateTime = DateTime.Now,
            });
        }
        // Only menu rows whose ProgramId is not yet stored are added; stored rows are never
        // updated from RouteInit.
        var known = context.Program.Select(e => e.ProgramId).ToHashSet();
        context.Program.AddRange(RouteInit.GetPrograms().Where(e => !known.Contains(e.ProgramId)));
        await context.SaveChangesAsync();
    }
}
