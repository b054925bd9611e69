using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Core;

/// <summary>
/// A dashboard shortcut of an account (UserInfoId) to a menu program (ProgramId, 0 until one is
/// picked), shown in SortBy order.
/// </summary>
public class QuickLink
{
    [Key]
    public Guid QuickLinkId { get; set; }
    public int ProgramId { get; set; }
    public Guid UserInfoId { get; set; }
    public int SortBy { get; set; }
    /// <summary>The program's name, for display.</summary>
    [NotMapped]
    public string Name { get; set; }
}
