using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Orders;

/// <summary>
/// An order of the shop: its number, status (0-4 count as sales), total and time.
/// </summary>
public class OrderMaster
{
    [Key]
    public int OrderMasterKey { get; set; }
    public string OrderNo { get; set; }
    public int StatusCode { get; set; }
    public decimal FTotal { get; set; }
    public DateTime? CreatedTime { get; set; }
}
