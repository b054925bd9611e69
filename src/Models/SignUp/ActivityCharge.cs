using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.SignUp;

/// <summary>
/// A charge type of an activity (name and amount) that a participant is signed up with.
/// </summary>
public class ActivityCharge
{
    [Key]
    public int ActivityChargeKey { get; set; }
    public Guid ActivityChargeId { get; set; }
    public int ActivityKey { get; set; }
    public string ActivityChargeName { get; set; }
    public decimal ActivityChargeAmount { get; set; }
    public int SortBy { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime? CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime? LastUpdateTime { get; set; }
}
