/*
 * Entity Framework model of a site message row that also stores its reply in the Replay fields.
 * QAndARecordClassName is the only field kept out of the database.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.WebSites;

/// <summary>
/// A message sent from the site (QAType 1 = contact form) and its reply (ReplyType 0 = not yet
/// answered).
/// </summary>
public class QAndARecord
{
    [Key]
    public int QAndARecordKey { get; set; }
    public Guid QAndARecordId { get; set; }
    /// <summary>
    /// Int key of the message's class; QAndARecordClassName carries that class's name for display.
    /// </summary>
    public int QAndARecordClassKey { get; set; }
    public int QAType { get; set; }
    public int ReplyType { get; set; }
    public string SexTitle { get; set; }
    public string ContactorName { get; set; }
    public string ContactPhone { get; set; }
    public string Email { get; set; }
    public string QATitle { get; set; }
    public string QAContent { get; set; }
    public int MainQAndARecordKey { get; set; }
    public int PQAndARecordKey { get; set; }
    public bool IsHeader { get; set; }
    public string ReplayName { get; set; }
    public string ReplayQAContent { get; set; }
    public DateTime? ReplayTime { get; set; }
    /// <summary>
    /// These audit fields are nullable and spelled LastUpdated..., unlike the product models, so a
    /// row can be saved with no creator recorded.
    /// </summary>
    public Guid? CreatedBy { get; set; }
    public DateTime? CreatedTime { get; set; }
    public Guid? LastUpdatedBy { get; set; }
    public DateTime? LastUpdatedTime { get; set; }
    /// <summary>The class's name, for display.</summary>
    [NotMapped]
    public string QAndARecordClassName { get; set; }
}
