namespace BrabeTia.Service.Core;

/// <summary>
/// Form posting helpers; registered by AddAdminService.
/// </summary>
public class PostFormService
{
}
