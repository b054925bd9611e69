/*
 * Reads activity sessions and charge types, each call on a fresh context, with ToList running the
 * query before the context is disposed.
 */
using BrabeTia.Models.SignUp;

namespace BrabeTia.Service.Commons;

public partial class OptionsService
{
    public IEnumerable<ActivitySetting> GetActivities(int activityKey)
    {
        using var context = _dbContextFactory.CreateDbContext();
        // -99 works as a wildcard that makes the filter true for every row; any other key keeps
        // only that activity's sessions, sorted by start date and then by key.
        return context.ActivitySetting.Where(e => activityKey == -99 || e.ActivityKey == activityKey)
            .OrderBy(e => e.ActivitySDate).ThenBy(e => e.ActivitySettingKey).ToList();
    }

    public IEnumerable<ActivityCharge> GetCharges(int activityKey)
    {
        using var context = _dbContextFactory.CreateDbContext();
        return context.ActivityCharge.Where(e => e.ActivityKey == activityKey).OrderBy(e => e.SortBy).ToList();
    }
}
