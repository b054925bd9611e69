namespace BrabeTia.Models.Options.System;

/// <summary>
/// The back office's colour options, bound through IOptions; the dashboard reads it.
/// </summary>
public class SystemColor
{
}
