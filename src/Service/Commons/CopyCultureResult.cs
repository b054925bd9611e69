namespace BrabeTia.Service.Commons;

/// <summary>
/// What a copy to another language reports: a header and a message for the message box.
/// </summary>
public class CopyCultureResult
{
    public string Header { get; set; }
    public string DefaultMessage { get; set; }
}
