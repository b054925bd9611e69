namespace BrabeTia.Service.WebSites.InterFaces;

/// <summary>
/// Sign-up queries of the activity pages.
/// </summary>
public interface ISignUpService
{
}
