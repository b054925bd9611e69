/*
 * Entity Framework model of one participant in a sign-up. The nullable SignUpTime1..5 columns hold
 * a time per check-in round, and the read-only Str properties turn them into display text through
 * the shared Format helper.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.SignUp;

/// <summary>
/// A participant of a sign-up, with a charge type and the check-in time of each round
/// (SignUpTime1..5, shown as StrSignUpTime1..5).
/// </summary>
public class SignUpDetail
{
    [Key]
    public int SignUpDetailKey { get; set; }
    public Guid SignUpDetailId { get; set; }
    public int SignUpKey { get; set; }
    public Guid SignUpId { get; set; }
    public int ActivitySettingKey { get; set; }
    public int ActivityChargeKey { get; set; }
    public string SignUpName { get; set; }
    public string SignUpPhone { get; set; }
    public string SignUpPid { get; set; }
    public string SignUpContent { get; set; }
    public DateTime? BirthDay { get; set; }
    /// <summary>
    /// Null means no time is recorded for that round, and Format then returns an empty string.
    /// </summary>
    public DateTime? SignUpTime1 { get; set; }
    public DateTime? SignUpTime2 { get; set; }
    public DateTime? SignUpTime3 { get; set; }
    public DateTime? SignUpTime4 { get; set; }
    public DateTime? SignUpTime5 { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime? CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime? LastUpdateTime { get; set; }

    /// <summary>
    /// Computed from SignUpTime1 on every read; [NotMapped] keeps EF from treating it as a column.
    /// </summary>
    [NotMapped]
    public string StrSignUpTime1 => Format(SignUpTime1);
    [NotMapped]
    public string StrSignUpTime2 => Format(SignUpTime2);
    [NotMapped]
    public string StrSignUpTime3 => Format(SignUpTime3);
    [NotMapped]
    public string StrSignUpTime4 => Format(SignUpTime4);
    [NotMapped]
    public string StrSignUpTime5 => Format(SignUpTime5);

    /// <summary>The charge type's name, for display.</summary>
    [NotMapped]
    public string ChargeTypeName { get; set; }

    /// <summary>
    /// Uses a fixed year/month/day hour:minute:second pattern with 24-hour HH. In .NET custom
    /// formats, '/' and ':' are separator placeholders, so the current culture's date and time
    /// separators replace them. Null gives an empty string.
    /// </summary>
    static string Format(DateTime? time) => time.HasValue ? time.Value.ToString("yyyy/MM/dd HH:mm:ss") : "";
}
