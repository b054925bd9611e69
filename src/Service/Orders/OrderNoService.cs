namespace BrabeTia.Service.Orders;

/// <summary>
/// Order number helpers; registered by AddAdminService.
/// </summary>
public class OrderNoService
{
}
