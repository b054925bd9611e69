/*
 * Registers the admin module's services in a dependency-injection container and turns on the
 * e-paper flag that RouteInit reads when it builds the menu lists. Most registrations use TryAdd,
 * so a service type the host has already registered keeps the host's registration.
 */
using Blazored.Toast;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BrabeTia.Admin
{
    public static class AdminModule
    {
        public static IServiceCollection AddAdminService(this IServiceCollection services)
        {
            // This static flag is read by RouteInit each time a menu list is built. It must be set
            // before that call for the e-paper group and its children to appear.
            Common.Constants.EpaperEnable = true;
            services.AddBlazoredToast();

            services.AddScoped<Service.EPaper.EPaperService>();
            services.AddTransient<Service.Line.LinePayService>();
            services.TryAddScoped<Service.Commons.ImageService>();
            // The factory runs once per scope and reads the settings through SettingService at
            // that moment. SettingService can be registered below because the factory is only
            // invoked at resolution time, after all registrations are done.
            services.TryAddScoped<Service.Commons.MailService>((p) =>
            {
                var setting = p.GetRequiredService<Service.Core.SettingService>().GetSetting();
                return new Service.Commons.MailService(setting);
            });
            services.TryAddScoped<Service.Core.SettingService>();
            services.TryAddScoped<Shares.Data.AppState>();
            services.TryAddSingleton<Service.Commons.OnlineState>();

            services.TryAddTransient<Admin.Services.Users.UsersService>();
            services.TryAddTransient<Service.Commons.CommonService>();
            services.TryAddTransient<Service.Commons.Interface.IOptionService, Service.Commons.OptionsService>();
            services.TryAddTransient<Service.Core.MenuService>();
            services.TryAddTransient<Service.Core.PostFormService>();
            services.TryAddTransient<Service.Core.UserService>();
            services.TryAddTransient<Service.Orders.InterFaces.IOrderInfoService, Service.Orders.OrderInfoService>();
            services.TryAddTransient<Service.Orders.OrderNoService>();
            services.TryAddTransient<Service.WebSites.InterFaces.ISignUpService, Service.WebSites.SignUpService>();
            services.TryAddTransient<Tools.JWTTool>();
            return services;
        }

    }
}
