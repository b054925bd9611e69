namespace BrabeTia.Service.Line;

/// <summary>
/// The LINE Pay service; registered by AddAdminService.
/// </summary>
public class LinePayService
{
}
