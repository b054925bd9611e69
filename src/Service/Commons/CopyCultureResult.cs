namespace BrabeTia.Service.Commons;

/// <summary>
/// What a CopyCultureService copy reports: a title and a message for the message box.
/// </summary>
public class CopyCultureResult
{
    public string Header { get; set; }
    public string DefaultMessage { get; set; }
}
