namespace BrabeTia.Service.Orders.InterFaces;

/// <summary>
/// Order queries; registered by AddAdminService.
/// </summary>
public interface IOrderInfoService
{
}
