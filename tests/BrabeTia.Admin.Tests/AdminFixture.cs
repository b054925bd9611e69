using System.Security.Claims;
using BrabeTia.Admin;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using MudBlazor;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace BrabeTia.Admin.Tests;

/// <summary>
/// One test database for the run (BRABETIA_TEST_DB, default brabetia_test), made anew and seeded
/// through the start class, plus the means to render pages and call endpoints against it.
/// </summary>
public class AdminFixture : IAsyncLifetime
{
    public static readonly string SrcDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src"));

    public IConfiguration Configuration { get; }
    public WebApplicationFactory<AdminHost> Web { get; }

    public AdminFixture()
    {
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        var database = Environment.GetEnvironmentVariable("BRABETIA_TEST_DB") ?? "brabetia_test";
        var main = new ConfigurationBuilder().AddJsonFile(Path.Combine(SrcDir, "appsettings.json")).Build();
        var connection = main.GetConnectionString("BrabeTia").Replace("Database=brabetia;", $"Database={database};");
        Configuration = new ConfigurationBuilder()
            .AddConfiguration(main)
            .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:BrabeTia"] = connection })
            .Build();
        Web = new WebApplicationFactory<AdminHost>().WithWebHostBuilder(b =>
        {
            b.UseContentRoot(SrcDir);
            b.UseSetting("ConnectionStrings:BrabeTia", connection);
        });
    }

    public async Task InitializeAsync()
    {
        var services = new ServiceCollection();
        AddServices(services);
        await using var provider = services.BuildServiceProvider();
        using (var scope = provider.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<BrabeTiaContext>().Database.EnsureDeleted();
        }
        await AdminHost.SeedAsync(provider, Configuration);
    }

    public Task DisposeAsync()
    {
        Web.Dispose();
        return Task.CompletedTask;
    }

    /// <summary>The program's own services, with what the web host would add.</summary>
    public void AddServices(IServiceCollection services)
    {
        services.AddSingleton(Configuration);
        services.AddSingleton<IWebHostEnvironment>(new TestEnvironment());
        services.AddLogging();
        AdminHost.ConfigureServices(services, Configuration);
    }

    /// <summary>A bunit context with the program's services, signed in as the given account.</summary>
    public BunitContext CreateContext(string userName = "admin")
    {
        var ctx = new BunitContext();
        // bunit's own renderer services (navigation, JS interop, ...) stay in force over the
        // server ones the program registers.
        var own = ctx.Services.ToList();
        AddServices(ctx.Services);
        // BootstrapBlazor keeps the last CacheManager built in a static; sharing the web host's
        // keeps a disposed test context from leaving the running host with a disposed cache.
        ctx.Services.AddSingleton(Web.Services.GetRequiredService<BootstrapBlazor.Components.ICacheManager>());
        foreach (var descriptor in own)
        {
            ctx.Services.Add(descriptor);
        }
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var user = NewDb().Users.AsNoTracking().Single(e => e.UserName == userName);
        ctx.AddAuthorization().SetAuthorized(userName).SetRoles("Admin")
            .SetClaims(new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()));
        return ctx;
    }

    /// <summary>Renders a page with the providers its layout would give it.</summary>
    public static IRenderedComponent<T> RenderPage<T>(BunitContext ctx, params (string Name, object Value)[] parameters) where T : IComponent
        => RenderPage<T>(ctx, out _, parameters);

    /// <summary>As RenderPage, also giving the host, whose providers show the page's dialogs and popovers.</summary>
    public static IRenderedComponent<T> RenderPage<T>(BunitContext ctx, out IRenderedComponent<IComponent> host, params (string Name, object Value)[] parameters) where T : IComponent
    {
        host = ctx.Render(b =>
        {
            b.OpenComponent<MudPopoverProvider>(0);
            b.CloseComponent();
            b.OpenComponent<MudDialogProvider>(1);
            b.CloseComponent();
            b.OpenComponent<T>(2);
            foreach (var (name, value) in parameters)
            {
                b.AddAttribute(3, name, value);
            }
            b.CloseComponent();
        });
        return host.FindComponent<T>();
    }

    /// <summary>
    /// Waits until no table of the page is loading, so that no query still runs on the page's
    /// context when the test ends.
    /// </summary>
    public static void WaitForTables<T>(IRenderedComponent<T> page) where T : IComponent
        => page.WaitForAssertion(() => Assert.Empty(page.FindAll("thead [role=progressbar]")));

    public BrabeTiaContext NewDb()
    {
        var options = new DbContextOptionsBuilder<BrabeTiaContext>().UseNpgsql(Configuration.GetConnectionString("BrabeTia")).Options;
        return new BrabeTiaContext(options);
    }

    class TestEnvironment : IWebHostEnvironment
    {
        public string WebRootPath { get; set; } = Path.Combine(SrcDir, "wwwroot");
        public IFileProvider WebRootFileProvider { get; set; } = new NullFileProvider();
        public string ApplicationName { get; set; } = "BrabeTia.Admin";
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
        public string ContentRootPath { get; set; } = SrcDir;
        public string EnvironmentName { get; set; } = "Development";
    }
}

[CollectionDefinition("db")]
public class DbCollection : ICollectionFixture<AdminFixture>
{
}
