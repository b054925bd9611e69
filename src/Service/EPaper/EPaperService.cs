namespace BrabeTia.Service.EPaper;

/// <summary>
/// The newsletter module's service; registered by AddAdminService.
/// </summary>
public class EPaperService
{
}
