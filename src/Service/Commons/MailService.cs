using BrabeTia.Models.Core;

namespace BrabeTia.Service.Commons;

/// <summary>
/// Sends mail with the site's settings.
/// </summary>
public class MailService
{
    readonly AppSetting _setting;

    public MailService(AppSetting setting)
    {
        _setting = setting;
    }
}
