using BrabeTia.Models.SignUp;

namespace BrabeTia.Service.Commons.Interface;

public partial interface IOptionService
{
    /// <summary>The sessions of an activity, or of every activity when activityKey is -99.</summary>
    IEnumerable<ActivitySetting> GetActivities(int activityKey);

    /// <summary>The charge types of an activity, by SortBy.</summary>
    IEnumerable<ActivityCharge> GetCharges(int activityKey);
}
