using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.Core;

/// <summary>
/// A help text (說明): a named, sorted piece of text; ReportContentId is the id in its URL.
/// </summary>
public class ReportContent
{
    [Key]
    public int ReportContentKey { get; set; }
    public Guid ReportContentId { get; set; }
    public string ReportContentName { get; set; }
    public int SortBy { get; set; }
    public string ReportContentData { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime LastUpdateTime { get; set; }
}
