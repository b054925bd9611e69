using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Core;

/// <summary>
/// A back-office menu entry. RouteInit assigns ProgramId; PProgramId 0 is the top level.
/// </summary>
public class Program
{
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
    public int ProgramId { get; set; }
    public int PProgramId { get; set; }
    public string ProgramName { get; set; }
    public string ProgramUrl { get; set; }
    public string ProgramHeaderText { get; set; }
    public string Icon { get; set; }
    public int SortBy { get; set; }
    public bool IsActive { get; set; }
    public bool IsMenu { get; set; }
    public bool IsExpanded { get; set; }
}
