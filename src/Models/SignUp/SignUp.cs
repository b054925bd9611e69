using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.SignUp;

/// <summary>
/// A sign-up for a session with its contact; the participants are SignUpDetail rows. Activity and
/// ActivitySetting are filled by ISignUpService.GetSignUpQuery for the list.
/// </summary>
public class SignUp
{
    [Key]
    public int SignUpKey { get; set; }
    public Guid SignUpId { get; set; }
    public int ActivityKey { get; set; }
    public int ActivitySettingKey { get; set; }
    public string ContactName { get; set; }
    public string Phone { get; set; }
    public string EMail { get; set; }
    public string Address { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime? CreatedTime { get; set; }
    public Guid LastUpdateBy { get; set; }
    public DateTime? LastUpdateTime { get; set; }

    [NotMapped]
    public Activity Activity { get; set; }
    [NotMapped]
    public ActivitySetting ActivitySetting { get; set; }
}
