/*
 * Stores each settings object as JSON in one SettingRecord row named after its type. Load reads
 * and deserializes that row; when it is missing, Load builds the defaults and saves them first.
 * Save inserts the row or overwrites it. The async Save... methods wrap the synchronous save in a
 * completed task. The LINE channel token and secret are read from configuration on each call and
 * are not stored here.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace BrabeTia.Service.Core;

/// <summary>
/// Reads and stores the settings objects, each as one SettingRecord row created with its
/// defaults when first read; the LINE channel's secrets come from configuration.
/// </summary>
public class SettingService
{
    readonly IDbContextFactory<BrabeTiaContext> _dbContextFactory;
    readonly IConfiguration _configuration;

    public SettingService(IDbContextFactory<BrabeTiaContext> dbContextFactory, IConfiguration configuration)
    {
        _dbContextFactory = dbContextFactory;
        _configuration = configuration;
    }

    /// <summary>
    /// Site:Domain is used only when the AppSetting row does not exist yet; after that, the stored
    /// value wins.
    /// </summary>
    public AppSetting GetSetting() => Load(() => new AppSetting { domain = _configuration["Site:Domain"] });

    public Task<bool> SaveSetting(AppSetting data) => Task.FromResult(Save(data));

    public LineNotifySetting GetLineNotifySettings() => Load(() => new LineNotifySetting());

    public Task<bool> SaveLineNotifySetting(LineNotifySetting data) => Task.FromResult(Save(data));

    public SignUpSetting GetSignUpSetting() => Load(() => new SignUpSetting());

    public Task<bool> SaveSignUpSetting(SignUpSetting data) => Task.FromResult(Save(data));

    public LineSetting GetLineSetting() => new LineSetting
    {
        Token = _configuration["Line:ChannelAccessToken"],
        Secret = _configuration["Line:ChannelSecret"],
    };

    T Load<T>(Func<T> defaults)
    {
        using var context = _dbContextFactory.CreateDbContext();
        // The row key is typeof(T).Name, e.g. "AppSetting" for the site settings.
        var row = context.SettingRecord.AsNoTracking().FirstOrDefault(e => e.SettingName == typeof(T).Name);
        if (row != null)
        {
            // An existing row takes precedence, so later changes to the defaults do not reach it.
            return JsonConvert.DeserializeObject<T>(row.SettingValue);
        }
        var value = defaults();
        Save(value);
        return value;
    }

    bool Save<T>(T value)
    {
        using var context = _dbContextFactory.CreateDbContext();
        var json = JsonConvert.SerializeObject(value);
        // This read is tracked so that setting SettingValue below is saved as an update.
        var row = context.SettingRecord.FirstOrDefault(e => e.SettingName == typeof(T).Name);
        if (row == null)
        {
            context.SettingRecord.Add(new SettingRecord { SettingName = typeof(T).Name, SettingValue = json });
        }
        else
        {
            row.SettingValue = json;
        }
        // A save of unchanged values writes nothing and still succeeds.
        context.SaveChanges();
        // Returns true on every path that reaches here; an exception from SaveChanges propagates
        // to the caller instead of producing false.
        return true;
    }
}
