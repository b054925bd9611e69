namespace BrabeTia.Models.Core;

/// <summary>
/// The SMTP server the site sends mail through (part of AppSetting).
/// </summary>
public class MailSetting
{
    public string EmailSMTPServer { get; set; }
    public int EmailSMTPPort { get; set; }
    public bool IsSSL { get; set; }
    public string smtpuser { get; set; }
    public string smtppwd { get; set; }
    public string fromuser { get; set; }
}
