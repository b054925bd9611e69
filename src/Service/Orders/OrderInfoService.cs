using BrabeTia.Service.Orders.InterFaces;

namespace BrabeTia.Service.Orders;

/// <summary>
/// Order queries; registered by AddAdminService.
/// </summary>
public class OrderInfoService : IOrderInfoService
{
}
