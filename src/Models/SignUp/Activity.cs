using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.SignUp;

/// <summary>
/// An activity or course of one language; its sessions are ActivitySetting rows.
/// </summary>
public class Activity
{
    [Key]
    public int ActivityKey { get; set; }
    public Guid ActivityId { get; set; }
    public string ActivityNo { get; set; }
    public string ActivityName { get; set; }
    /// <summary>The HTML description edited in TinyMCE.</summary>
    public string ActivityDescription { get; set; }
    public string ActivityShortDescription { get; set; }
    public string ActivityLocationDescription { get; set; }
    public string ActivityPriceDescription { get; set; }
    public int ProductionAreaKey { get; set; }
    public int SortBy { get; set; }
    public int LCID { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime? CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime? LastUpdateTime { get; set; }
}
