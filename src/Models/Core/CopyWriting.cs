using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Core;

/// <summary>
/// A piece of copy (HTML) in one language; entries with no UserinfoId are the shared ones.
/// </summary>
public class CopyWriting
{
    [Key]
    public int CopyWritingKey { get; set; }
    public Guid CopyWritingId { get; set; }
    public string CopyWritingName { get; set; }
    public string CopyWritingContent { get; set; }
    public int SortBy { get; set; }
    public int LCID { get; set; }
    public Guid? UserinfoId { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
