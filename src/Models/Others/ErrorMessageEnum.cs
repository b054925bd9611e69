namespace BrabeTia.Models.Others;

/// <summary>
/// The error codes an APIResult carries.
/// </summary>
public enum ErrorMessageEnum
{
    NONE,
    InvalidArgument,
    UserOrPasswordFailed,
}
