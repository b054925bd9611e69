using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.SignUp;

/// <summary>
/// A session of an activity: dates, sign-up period, limit, check-in rounds (SignTimes, up to 5)
/// and its status (0 new, 1 開放報名, 2 結束報名, 3 課程結束, 4 課程關閉).
/// </summary>
public class ActivitySetting
{
    [Key]
    public int ActivitySettingKey { get; set; }
    public Guid ActivitySettingId { get; set; }
    public int ActivityKey { get; set; }
    public string ActivitySettingNo { get; set; }
    public string ActivitySettingName { get; set; }
    public int StatusCode { get; set; }
    public int LimitCount { get; set; }
    /// <summary>How many participants are signed up for the session (see ReCount).</summary>
    public int SignUpCount { get; set; }
    public DateTime? ActivitySDate { get; set; }
    public DateTime? ActivityEDate { get; set; }
    public DateTime? RegStart { get; set; }
    public DateTime? RegEnd { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public int ProductionAreaKey { get; set; }
    public int SignTimes { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime? CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime? LastUpdateTime { get; set; }

    [NotMapped]
    public string StatusCodeName => StatusCode switch
    {
        1 => "開放報名",
        2 => "結束報名",
        3 => "課程結束",
        4 => "課程關閉",
        _ => "未開放",
    };
}
