using System.ComponentModel.DataAnnotations;

namespace BrabeTia.Models.WebSites;

/// <summary>
/// A class (topic) of site messages.
/// </summary>
public class QAndARecordClass
{
    [Key]
    public int QAndARecordClassKey { get; set; }
    public string QAndARecordClassName { get; set; }
}
